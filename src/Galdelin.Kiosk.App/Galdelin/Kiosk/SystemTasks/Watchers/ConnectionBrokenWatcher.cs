/*
 * Reacts to server connection broken and established notifications by running a one-second polling
 * loop. Once each configured timeout has passed since the break, the loop escalates to hibernate
 * or suspend, a dispatcher reload, or a BIOS restart. A broken event resets the outage start and
 * the one-shot flags, then restarts the loop. An established event cancels the loop and logs how
 * long the outage lasted. When the active skin works offline, the loop is stopped instead, but the
 * break time is still recorded for that duration log.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.OSHelpers;
using Interfaces;
using Interfaces.Skins;
using MediatR;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.Watchers;

public class ConnectionBrokenWatcher : IDisposable,
                                       INotificationHandler<ConnectionBrokenEvent>,
                                       INotificationHandler<ConnectionEstablishedEvent>
{
    private readonly ILogger<ConnectionBrokenWatcher> _logger;
    private readonly SettingsManager _settingsManager;
    private readonly ISkinManager _skinManager;

    protected Settings Settings => _settingsManager.Settings;

    protected NetworkSettings NetworkSettings => Settings.NetworkSettings;

    /// <summary>
    /// Start of the current outage. Every timeout is measured from this value, and the established
    /// handler subtracts it to report the outage length.
    /// </summary>
    private DateTime noConnectionTime = DateTime.Now;

    /// <summary>
    /// One-shot flags: each action fires at most once per outage, although the loop keeps ticking
    /// after it fires.
    /// </summary>
    private bool _hibernationFired;
    private bool _osShutdownAndWakeUpOnTimeFired;
    private bool _osRebootFired;
    private CancellationTokenSource? _cts;
    private Task? _monitorTask;

    public ConnectionBrokenWatcher(ILogger<ConnectionBrokenWatcher> logger,
                                   SettingsManager settingsManager,
                                   ISkinManager skinManager)
    {
        _logger = logger;
        _settingsManager = settingsManager;
        _skinManager = skinManager;
    }

    public Task Handle(ConnectionBrokenEvent brokenEvent, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Зв'язок з сервером відсутній.");

        // Якщо скін може працювати без зв'язку — не запускаємо моніторинг перезавантаження/вимкнення
        if (_skinManager.ActiveSkin?.WorksOffline == true)
        {
            _logger.LogInformation("Скін {Skin} може працювати без зв'язку, моніторинг перезавантаження/вимкнення пропущено.",
                                   _skinManager.ActiveSkin.Name);
            StopMonitoring();
            noConnectionTime = brokenEvent.BrokenAt;
            return Task.CompletedTask;
        }

        // A repeated broken event restarts all timeouts from the new break time.
        RestartMonitoring(brokenEvent.BrokenAt);
        return Task.CompletedTask;
    }

    public Task Handle(ConnectionEstablishedEvent establishedEvent, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Зв'язок з сервером встановлено.");

        StopMonitoring();

        // Example: broken at 10:00 and established at 10:07 gives 00:07:00. With no broken event
        // since construction, the interval is measured from construction time.
        var interval = establishedEvent.EstablishedAt - noConnectionTime;
        _logger.LogInformation("Час відсутності зв'язку: {Interval}", interval);
        return Task.CompletedTask;
    }

    private void RestartMonitoring(DateTime brokenAt)
    {
        // Cancels any earlier loop first, so two loops never act on the same outage.
        StopMonitoring();

        noConnectionTime = brokenAt;
        _hibernationFired = false;
        _osRebootFired = false;
        _osShutdownAndWakeUpOnTimeFired = false;
        _cts = new CancellationTokenSource();
        // Runs on the thread pool so the notification handler returns at once.
        var token = _cts.Token;
        _monitorTask = Task.Run(() => MonitorLoopAsync(token));
    }

    private async Task MonitorLoopAsync(CancellationToken token)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Settings are read once when the loop starts, so changes made during an outage apply only
        // from the next outage.
        var settings = NetworkSettings;
        try
        {
            while (await timer.WaitForNextTickAsync(token))
            {
                var currentDate = DateTime.Now;
                // Hibernation
                if (!_hibernationFired && settings.UseHibernationRestart && noConnectionTime.AddMinutes(settings.HibernationRestartTimeout) < currentDate)
                {
                    _hibernationFired = true;
                    try
                    {
                        _logger.LogDebug("Вхід у режим гібернації");
                        WakeUpController.SetWakeUpTime(DateTime.Now.AddSeconds(10));
                        var option = settings.UseSuspendRestartMethod
                            ? RestartOptions.Suspend
                            : RestartOptions.Hibernate;
                        SystemController.ExitSystem(option);
                        // Returning ends the loop, so the reboot and BIOS checks never run for
                        // this outage after a successful exit request.
                        return; // На цьому роботу завершуємо
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Помилка при гібернації, виконуємо перезавантаження");
                        // If hibernate or suspend throws, a dispatcher reload is requested instead
                        // and the loop keeps running.
                        DispatcherController.ShutdownDispatcher(ExitReason.ReloadRequest);
                    }
                }

                // Restart IF Need
                if (!_osRebootFired && noConnectionTime.AddMinutes(settings.RebootTimeout) < currentDate)
                {
                    _osRebootFired = true;
                    _logger.LogDebug("Перезавантаження по таймеру");
                    DispatcherController.ShutdownDispatcher(ExitReason.ReloadRequest);
                }

                // Shutdown IF Need
                if (!_osShutdownAndWakeUpOnTimeFired && settings.UseBiosRestart && noConnectionTime.AddMinutes(settings.BiosRestartTimeout) < currentDate)
                {
                    _osShutdownAndWakeUpOnTimeFired = true;
                    _logger.LogDebug("Вимкнення по таймеру (BIOS restart)");
                    DispatcherController.ShutdownDispatcher(ExitReason.RestartBIOS);
                }
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Моніторинг зупинено");
        }
    }

    private void StopMonitoring()
    {
        if (_cts is null)
            return;

        // Cancel comes before Dispose so the timer wait observes cancellation. Clearing the field
        // makes later calls no-ops.
        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }

    public void Dispose()
    {
        StopMonitoring();
    }
}
