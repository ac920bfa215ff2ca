/*
 * Watches the terminal's health in the background and, when a check fails, logs an event and shuts
 * down the application or the machine through the dispatcher. StartAsync launches a repeating loop
 * for each enabled monitor (circuit count against open windows, and thread pool availability) and
 * subscribes to the frontend watchdog's freeze events. Slow heartbeats arrive from outside through
 * OnHeartbeatSlow. CircuitOpened and CircuitClosed keep a shared circuit count that the circuit
 * monitor reads to decide when to start or tear down its own inner timer. Every failure path ends
 * in Restart, and StopAsync cancels the shared token, unsubscribes, and waits a bounded time for
 * the loops.
 */
using System.Collections.Concurrent;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Common.Interfaces.Health;
using Galdelin.Kiosk.Interfaces.BarcodeReader.Enums;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Galdelin.Kiosk.Utilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using SettingsConfig;
using IWindowManager = Galdelin.Kiosk.Interfaces.UI.IWindowManager;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health;

public class HealthService : IHostedService, IHealthService
{
    private readonly ILogger<HealthService> _logger;
    private readonly IWindowManager _windowManager;
    private readonly IEventLogService _eventLogService;
    private readonly SettingsManager _settingsManager;
    private readonly IFrontendWatchdogExtended _frontendWatchdog;
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Settings are read through the manager on every access, so the derived properties below see
    /// current values each time they are read, except where StartAsync captures them once.
    /// </summary>
    protected Settings Settings => _settingsManager.Settings;
    protected HealthSettings HealthSettings => Settings.HealthSettings;

    private bool EnableCircuitRebootMonitor => HealthSettings.EnableCircuitRebootMonitor;
    /// <summary>
    /// The setting is in minutes, so a value of 5 becomes a five-minute span.
    /// </summary>
    private TimeSpan CircuitRebootMonitorTimeout => TimeSpan.FromMinutes(HealthSettings.CircuitRebootMonitorTimeout);
    private TimeSpan CircuitRebootMonitorFrequency => TimeSpan.FromMinutes(HealthSettings.CircuitRebootMonitorFrequency);
    private RestartType CircuitMonitorRestartType => HealthSettings.CircuitMonitorRestartType;

    private bool EnableThreadPoolMonitor => HealthSettings.EnableThreadPoolMonitor;
    private TimeSpan ThreadPoolMonitorFrequency => TimeSpan.FromMinutes(HealthSettings.ThreadPoolMonitorFrequency);
    private RestartType ThreadPoolMonitorRestartType => HealthSettings.ThreadPoolMonitorRestartType;
    /// <summary>
    /// The setting is a percentage turned into a fraction, so 20 becomes 0.2, which CheckThreadPool
    /// multiplies by the maximum thread counts.
    /// </summary>
    private double MinThreadPoolMonitorAvailabilityPercent => HealthSettings.MinThreadPoolMonitorAvailabilityPercent / 100.0;

    private bool EnableRebootOnHeartbeatSlow => HealthSettings.EnableRebootOnHeartbeatSlow;
    private RestartType HeartbeatSlowRestartType => HealthSettings.HeartbeatSlowRestartType;

    private bool EnableFrontendWatchdog => HealthSettings.EnableFrontendWatchdog;
    private RestartType FrontendWatchdogFreezeRestartType => HealthSettings.FrontendWatchdogFreezeRestartType;
    protected bool TryReloadPageOnFrontendFrezeDetected => HealthSettings.TryReloadPageOnFrontendFrezeDetected;

    protected CancellationToken Token => _cts.Token;
    protected int OpenWindowsCount => _windowManager.OpenWindowsCount;

    private readonly List<Task> _tasks = new();
    /// <summary>
    /// Static, so the count is shared by every instance; CircuitOpened and CircuitClosed change it
    /// with Interlocked, while the monitors read it without locking.
    /// </summary>
    private static int _activeCircuits = 0;
    private static DateTime _lastActive = DateTime.UtcNow;

    /// <summary>
    /// Maps a window key to the last time OnFrontendFreezeOccurred attempted a reload, so reloads
    /// per window are throttled to one per MinRestartInterval.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastRestartTimes = new();
    private static readonly TimeSpan MinRestartInterval = TimeSpan.FromMinutes(15);

    public HealthService(ILogger<HealthService> logger, IWindowManager windowManager, IEventLogService eventLogService, IFrontendWatchdogExtended frontendWatchdog, SettingsManager settingsManager)
    {
        _logger = logger;
        _windowManager = windowManager;
        _eventLogService = eventLogService;
        _frontendWatchdog = frontendWatchdog;
        _settingsManager = settingsManager;
    }

    /// <summary>
    /// Called when a browser circuit ends; _lastActive is refreshed only while at least one circuit
    /// remains.
    /// </summary>
    public void CircuitClosed()
    {
        Interlocked.Decrement(ref _activeCircuits);
        _logger.LogInformation("Circuit closed. Active: {count}", _activeCircuits);

        if (_activeCircuits > 0)
        {
            _lastActive = DateTime.UtcNow;
        }
    }

    public void CircuitOpened()
    {
        Interlocked.Increment(ref _activeCircuits);
        _lastActive = DateTime.UtcNow;
        _logger.LogInformation("Circuit opened. Active: {count}", _activeCircuits);
    }

    /// <summary>
    /// Runs on each tick of the circuit loop and compares the circuit count with the number of open
    /// windows. On a shortfall it starts the inner timer once; later calls do nothing while that
    /// timer exists. Once the counts match, the timer is released.
    /// </summary>
    private async Task MonitorCircuits(CancellationToken token)
    {
        if (_activeCircuits < OpenWindowsCount)
        {
            if (_circuitTimer == null)
            {
                _logger.LogInformation("Starting periodic circuit monitor...");
                _circuitCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                // The timer period is the timeout, so the first check fires a full timeout after
                // the shortfall was seen; with a 3-minute timeout, windows are reloaded only if
                // circuits are still missing 3 minutes later.
                _circuitTimer = new PeriodicTimer(CircuitRebootMonitorTimeout);
                _circuitTask = Task.Run(async () =>
                {
                    try
                    {
                        while (await _circuitTimer.WaitForNextTickAsync(_circuitCts.Token))
                        {
                            // If circuits caught up between ticks, nothing is done on this tick;
                            // the timer keeps running until the next MonitorCircuits call releases
                            // it.
                            if (_activeCircuits >= OpenWindowsCount)
                            {
                                continue;
                            }

                            int timeoutSeconds = 10;

                            try
                            {
                                TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);
                                // The reload runs on a pool thread and races a 10-second delay, so
                                // a hung RestartWindows cannot block this loop.
                                Task reloadTask = Task.Run(() => _windowManager.RestartWindows());
                                Task delayTask = Task.Delay(TimeSpan.FromSeconds(timeoutSeconds));

                                Task completedTask = await Task.WhenAny(reloadTask, delayTask);

                                // If the reload itself does not return within 10 seconds, Restart
                                // is called with failfast set, so the process ends even if the
                                // shutdown call returns.
                                if (completedTask == delayTask)
                                {
                                    string reason = $"RestartMainWindow timed out after {timeoutSeconds}s. Call FailFast.";
                                    _logger.LogError(reason);
                                    await Restart(CircuitMonitorRestartType, true, reason, reason: "reason=CircuitNotFoundAfterTimeout");
                                    return;
                                }

                                // Polls every 500 ms until the circuit count reaches the window
                                // count; it uses the outer service token, so StopAsync cancels it.
                                Task pageLoadTask = Task.Run(async () =>
                                {
                                    while (_activeCircuits < OpenWindowsCount)
                                    {
                                        await Task.Delay(500, token);
                                    }
                                });

                                // Gives the reloaded pages a second 10-second window to reconnect;
                                // on timeout the restart is requested without failfast.
                                Task finishedTask = await Task.WhenAny(pageLoadTask, Task.Delay(timeout, token));

                                if (finishedTask != pageLoadTask)
                                {
                                    _logger.LogError("Page load timed out after {timeout}s", timeout.TotalSeconds);
                                    await Restart(CircuitMonitorRestartType, reason: "reason=CircuitNotFoundAfterTimeout");
                                    return;
                                }

                                // Success ends the timer loop; the finally below then clears the
                                // timer so a later shortfall starts a fresh monitor.
                                if (_activeCircuits >= _windowManager.OpenWindowsCount)
                                {
                                    _logger.LogInformation("Circuits became active after reload window.");
                                    return;
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception from the reload or the waits is logged and falls
                                // through to the restart below.
                                _logger.LogError(e, "RestartMainWindow failed");
                            }

                            // Reached when the reload threw, or when the pages loaded but the
                            // circuit count dropped again before this check.
                            _logger.LogWarning("No active circuits for {timeout}. Restarting...", CircuitRebootMonitorTimeout);
                            await Restart(CircuitMonitorRestartType, reason: "reason=CircuitNotFound");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    finally
                    {
                        // Whichever way the loop ends (return, cancellation or exception), the
                        // timer fields are cleared so MonitorCircuits can start a new one.
                        ReleaseCircuitTimer();
                    }
                });
            }
        }
        else if (_circuitTimer != null)
        {
            _logger.LogInformation("Stopping periodic circuit monitor (active circuits present).");
            ReleaseCircuitTimer();
        }
    }

    /// <summary>
    /// Compares available worker and IO threads with a fraction of their maximums; for example,
    /// with a maximum of 1000 workers and a threshold of 0.2, a restart is requested when fewer
    /// than 200 are available. The two checks are independent, so one pass can call Restart twice.
    /// </summary>
    private async Task CheckThreadPool(CancellationToken token)
    {
        ThreadPool.GetAvailableThreads(out int workerThreads, out int ioThreads);
        ThreadPool.GetMaxThreads(out int maxWorker, out int maxIO);

        double threshold = MinThreadPoolMonitorAvailabilityPercent;

        if (workerThreads < maxWorker * threshold)
        {
            _logger.LogWarning("ThreadPool starvation detected. Available workers: {avail}/{max}", workerThreads, maxWorker);
            await Restart(ThreadPoolMonitorRestartType, reason: "reason=ThreadPoolStarvationWorker");
        }

        if (ioThreads < maxIO * threshold)
        {
            _logger.LogWarning("IO ThreadPool starvation detected. Available IO: {avail}/{max}", ioThreads, maxIO);
            await Restart(ThreadPoolMonitorRestartType, reason: "reason=ThreadPoolStarvationIO");
        }
    }

    /// <summary>
    /// Runs the chosen shutdown on a pool thread, which records an event with a 15-second logging
    /// timeout and then shuts down the dispatcher. It waits at most 120 seconds and forces a
    /// process restart if that wait runs out. With failfast set, it then flushes logs, requests a
    /// restart and terminates the process regardless of the outcome.
    /// </summary>
    private async Task Restart(RestartType type, bool failfast = false, string message = null, string reason = null)
    {
        TimeSpan shutdownTimeout = TimeSpan.FromSeconds(120);
        try
        {
            Task shutdownTask = Task.Run(() =>
            {
                switch (type)
                {
                    case RestartType.RestartApplication:
                        _eventLogService.AddToEventLogWithTimeoutAsync(Kiosk.Data.Enums.EventSource.Process, Kiosk.Data.Enums.EventCode.HealthSystemRestart, reason, timeoutSeconds: 15, CancellationToken.None);
                        DispatcherController.ShutdownDispatcher(global::Interfaces.ExitReason.UserExit, true);
                        break;

                    case RestartType.RestartOS:
                        _eventLogService.AddToEventLogWithTimeoutAsync(Kiosk.Data.Enums.EventSource.Process, Kiosk.Data.Enums.EventCode.HealthSystemRebootOs, reason, timeoutSeconds: 15, CancellationToken.None);
                        DispatcherController.ShutdownDispatcher(global::Interfaces.ExitReason.Reboot, true);
                        break;

                    // Any other RestartType falls back to the application restart path.
                    default:
                        _eventLogService.AddToEventLogWithTimeoutAsync(Kiosk.Data.Enums.EventSource.Process, Kiosk.Data.Enums.EventCode.HealthSystemRestart, reason, timeoutSeconds: 15, CancellationToken.None);
                        DispatcherController.ShutdownDispatcher(global::Interfaces.ExitReason.UserExit, true);
                        break;
                }
            });

            // The delay is not cancellable, so a hung shutdown is always waited out for the full
            // 120 seconds.
            Task completed = await Task.WhenAny(shutdownTask, Task.Delay(shutdownTimeout));

            if (completed != shutdownTask)
            {
                _logger.LogError("ShutdownDispatcher timed out after {timeout}s", shutdownTimeout.TotalSeconds);
                global::Utilities.SystemController.ExitSystem(global::Utilities.RestartOptions.ProcessRestart, true);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "ShutdownDispatcher failed");
        }
        finally
        {
            // The finally runs after the catch as well, so the failfast path ends the process even
            // when the shutdown threw.
            if (failfast)
            {
                // Flushes Serilog first so buffered events are written before FailFast ends the
                // process without further cleanup.
                Log.CloseAndFlush();
                global::Utilities.SystemController.ExitSystem(global::Utilities.RestartOptions.ProcessRestart, true);
                Environment.FailFast(message ?? "Forced failfast after restart attempt.");
            }
        }
    }

    /// <summary>
    /// Handler for the watchdog's detected event; it always restarts with the configured type and
    /// puts the window key into the event reason.
    /// </summary>
    protected async Task OnFrontendFreezeDetected(string windowKey)
    {
        _logger.LogWarning("Frontend freeze detected. Window key: {windowKey}", windowKey);
        await Restart(FrontendWatchdogFreezeRestartType, reason: $"reason=FrontendFreezeDetected_{windowKey}");
    }

    /// <summary>
    /// Called from outside; does nothing when disabled, otherwise restarts with failfast so the
    /// process is sure to end.
    /// </summary>
    public async Task OnHeartbeatSlow()
    {
        if (!EnableRebootOnHeartbeatSlow)
        {
            return;
        }

        _logger.LogWarning("OnHeartbeatSlow. Restarting...");
        await Restart(HeartbeatSlowRestartType, true, reason: "reason=OnHeartbeatSlow");
    }

    /// <summary>
    /// The enable flags are read once here, so later settings changes neither add nor remove
    /// monitors. Loops run in the background on the service token, and this method returns at once.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("HealthService initializing...");

        if (EnableCircuitRebootMonitor)
        {
            _tasks.Add(StartMonitorLoop(MonitorCircuits, CircuitRebootMonitorFrequency, Token));
            _logger.LogInformation("EnableCircuitRebootMonitor.");
        }

        if (EnableThreadPoolMonitor)
        {
            _tasks.Add(StartMonitorLoop(CheckThreadPool, ThreadPoolMonitorFrequency, Token));
            _logger.LogInformation("EnableThreadPoolMonitor.");
        }

        if (EnableFrontendWatchdog)
        {
            _frontendWatchdog.OnFreezeDetected += OnFrontendFreezeDetected;
            _frontendWatchdog.OnFreezeOccurred += OnFrontendFreezeOccurred;
            _logger.LogInformation("EnableFrontendWatchdog.");
        }

        _logger.LogInformation("HealthService initialized.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for the watchdog's occurred event; instead of restarting, it tries to reload only
    /// the affected window.
    /// </summary>
    private async Task OnFrontendFreezeOccurred(string windowKey)
    {
        try
        {
            if (!TryReloadPageOnFrontendFrezeDetected) return;

            DateTime now = DateTime.UtcNow;

            // If the last reload of this window was 5 minutes ago, it is skipped; once 15 minutes
            // have passed, the reload proceeds.
            if (_lastRestartTimes.TryGetValue(windowKey, out DateTime lastRestart))
            {
                TimeSpan elapsed = now - lastRestart;
                if (elapsed < MinRestartInterval)
                {
                    _logger.LogWarning("Часті спроби перезавантаження для вікна '{windowKey}'. Останній перезапуск був {elapsedMinutes:F1} хв. тому (мін. інтервал: {minIntervalMinutes} хв). Пропускаємо.", windowKey, elapsed.TotalMinutes, MinRestartInterval.TotalMinutes);
                    return;
                }
            }

            // The time is recorded before the reload, so a reload that throws still counts toward
            // the throttle.
            _lastRestartTimes[windowKey] = now;

            _logger.LogWarning("Frontend freeze occurred. Attempting to reload page. Window key: {windowKey}", windowKey);

            // Only these two keys trigger a reload; any other key is still recorded in the
            // dictionary, but nothing is reloaded.
            switch (windowKey)
            {
                case "MainWindow":
                    _windowManager.RestartMainWindow();
                    break;

                case "AdvertisementPlayerWindow":
                    _windowManager.RestartAdPlayerWindow();
                    break;
            }
        }
        catch (Exception e)
        {
            // Exceptions are caught so they do not propagate to the watchdog that raised the
            // event.
            _logger.Error(e, "OnFrontendFreezeOccurred failed");
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("HealthService stopping...");

        // Cancelling first makes the loops stop at their next delay or check.
        _cts.Cancel();

        try
        {
            _frontendWatchdog.OnFreezeDetected -= OnFrontendFreezeDetected;
            _frontendWatchdog.OnFreezeOccurred -= OnFrontendFreezeOccurred;

            using CancellationTokenSource timeoutCts = new(TimeSpan.FromSeconds(30));
            using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token);
            // The wait for the monitor loops is capped at 30 seconds; running out of time surfaces
            // as OperationCanceledException and is logged as a warning.
            await Task.WhenAll(_tasks).WaitAsync(linkedCts.Token);
            ReleaseCircuitTimer();
            _logger.LogInformation("HealthService stopped cleanly.");
        }
        catch (OperationCanceledException e)
        {
            _logger.LogWarning(e.Message);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error during HealthService shutdown.");
        }
        finally
        {
            // After disposal Token can no longer be read, so this instance is not meant to be
            // started again.
            _cts.Dispose();
        }

        _logger.LogInformation("HealthService stopped.");
    }

    /// <summary>
    /// Runs the check immediately, then waits the interval, and repeats until cancelled; exceptions
    /// from a check are logged and the loop continues. The interval is fixed when the loop starts.
    /// </summary>
    private Task StartMonitorLoop(Func<CancellationToken, Task> checkFunc, TimeSpan interval, CancellationToken token)
    {
        return Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await checkFunc(token);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Health check failed");
                }

                await Task.Delay(interval, token);
            }
        }, token);
    }

    /// <summary>
    /// A non-null _circuitTimer marks the inner circuit monitor as running; these three fields are
    /// created together in MonitorCircuits and cleared together below.
    /// </summary>
    private PeriodicTimer? _circuitTimer;
    private Task? _circuitTask;
    private CancellationTokenSource? _circuitCts;

    /// <summary>
    /// Cancels and disposes the linked token source and the timer, then clears all three fields. It
    /// does nothing when no timer exists, so repeated calls from the loop's finally,
    /// MonitorCircuits and StopAsync do no harm.
    /// </summary>
    private void ReleaseCircuitTimer()
    {
        if (_circuitTimer != null)
        {
            try
            {
                _circuitCts?.Cancel();
                _circuitCts?.Dispose();
                _circuitCts = null;
                _circuitTimer?.Dispose();
                _circuitTimer = null;
                _circuitTask = null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка під час зупинки монітора circuits");
            }
        }
    }
}
