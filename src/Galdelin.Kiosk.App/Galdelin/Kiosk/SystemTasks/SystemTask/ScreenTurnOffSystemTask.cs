/*
 * Turns the monitor off for the configured window and back on when the window ends. While the task
 * is enabled and the time is inside the window, every touch restarts a two-minute countdown that
 * switches the monitor off again. A screen woken by a touch therefore goes dark two minutes after
 * the last touch. Only one countdown is pending at a time: a new one cancels the previous, and
 * abort or dispose cancels the pending one.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Galdelin.Kiosk.Utilities.Common.OSHelpers;
using Microsoft.Extensions.Logging;
using Utilities;
using Garvifen.BusinessObjects.SystemEvent;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class ScreenTurnOffSystemTask: SystemTaskBase, IDisposable
{
    private CancellationTokenSource _cts;
    private Task _restartTask;
    protected readonly IUserActivityService UserActivityService;
    /// <summary>
    /// Fixed delay after the last touch before the monitor is switched off again.
    /// </summary>
    private readonly TimeSpan _timeout = TimeSpan.FromMinutes(2);

    public ScreenTurnOffSystemTask(ITimeChangeNotifier notifier, ILogger<ScreenTurnOffSystemTask> logger, IUserActivityService userActivityService, IDefaultPageWaiter defaultPageWaiter) : base(notifier, logger, defaultPageWaiter)
    {
        UserActivityService = userActivityService;
        UserActivityService.OnActivity += OnUserActivity;
        Token.Register(() => UserActivityService.OnActivity -= OnUserActivity);
    }

    private void OnUserActivity(DateTime time)
    {
        // Activity events that arrive while a restart is still running are dropped.
        if (_restartTask is { IsCompleted: false })
            return;

        _restartTask = Task.Run(RestartTimer);
    }

    private void RestartTimer()
    {
        // Outside the window, or for any non-Interval start type, touches do not make the monitor
        // go off again.
        if (!IsEnabled || !IsInInterval)
            return;

        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        
        RunMonitorOffTimerAsync(_cts.Token);
    }

    private async Task RunMonitorOffTimerAsync(CancellationToken token)
    {
        try
        {
            // The periodic timer is used for a single tick, and cancellation by a newer touch ends
            // the wait.
            using PeriodicTimer timer = new PeriodicTimer(_timeout);
            bool ticked = await timer.WaitForNextTickAsync(token);
            if(ticked && IsEnabled && IsInInterval)
            {
                Logger.LogInformation("Повторне вимкнення монітора");
                // Calls EventStartedAsync directly, so unlike a scheduled start it does not wait
                // for the start screen.
                await EventStartedAsync();
            }
        }
        catch (OperationCanceledException)
        {
            // нормальное завершение
        }
    }

    protected override async Task EventStartedAsync()
    {
        Logger.LogInformation("Вимкнення монітора");
        MonitorController.TurnOff();
    }

    protected override async  Task EventFinishedAsync()
    {
        Logger.LogInformation("Вмикання монітора");
        _cts?.Cancel();
        // Run by the base interval timer at the window's end; the base then calls StartEventAsync
        // to schedule the next window.
        MonitorController.TurnOn();
    }

    public override void Abort()
    {
        base.Abort();
        _cts?.Cancel();
    }

    public override void Dispose()
    {
        base.Dispose();
        _cts?.Cancel();
        _cts?.Dispose();
        UserActivityService.OnActivity -= OnUserActivity;
    }

    public override string ToString() => "Вимкнення монітора";
}
