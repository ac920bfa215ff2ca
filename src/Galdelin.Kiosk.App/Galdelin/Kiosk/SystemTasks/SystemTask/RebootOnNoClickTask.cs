/*
 * Reboots the terminal after a configured number of minutes pass with no touch. It does this only
 * while the task is enabled, the current time is inside its window, and Setup has read a valid
 * minute count. Each activity event starts a one-shot countdown on a pool thread, and every
 * restart cancels the previous countdown, so only the newest one can reach the reboot. The
 * countdown also starts when the window opens. It is cancelled when the window ends, on abort and
 * on dispose.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.SystemEvent;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class RebootOnNoClickTask : SystemTaskBase
{
    /// <summary>
    /// Cancelling this source stops the pending countdown. A new source is made on every restart,
    /// so older countdowns end quietly.
    /// </summary>
    private CancellationTokenSource _cts;
    private Task _restartTask;
    /// <summary>
    /// Stays Zero until Setup parses a whole number of minutes from the setting options.
    /// </summary>
    public TimeSpan Time { private set; get; } = TimeSpan.Zero;
    protected readonly IUserActivityService UserActivityService;
    
    // для безпеки він в true, і заборонений запуск
    // щоб виключити перезавантаження, якщо інтервал по інші причині невідомий.
    private bool preventRun = true; 
    
    public RebootOnNoClickTask(ITimeChangeNotifier notifier, ILogger<RebootOnNoClickTask> logger, IUserActivityService userActivityService, IDefaultPageWaiter defaultPageWaiter) : base(notifier, logger, defaultPageWaiter)
    {
        UserActivityService = userActivityService;
        UserActivityService.OnActivity += OnUserActivity;
        // Token is cancelled in the base Dispose, so the handler is detached there as well.
        Token.Register(() => UserActivityService.OnActivity -= OnUserActivity);
    }
    private void OnUserActivity(DateTime time)
    {
        // Activity events that arrive while a restart is still running are dropped, not queued.
        if (_restartTask is { IsCompleted: false })
            return;

        _restartTask = Task.Run(RestartTimer);
    }

    private void RestartTimer()
    {
        // IsInInterval is false for every start type other than Interval, so the countdown only
        // runs for interval-scheduled tasks.
        if (!IsEnabled || !IsInInterval || preventRun)
            return;

        var cts = new CancellationTokenSource();
        Interlocked.Exchange(ref _cts, cts)?.Cancel();
        
        // Not awaited, so RestartTimer returns as soon as the countdown is armed.
        RunRebootTimerAsync(cts.Token);
    }

    private async Task RunRebootTimerAsync(CancellationToken token)
    {
        try
        {
            // The periodic timer is used for a single tick. A newer touch cancels the token, which
            // throws OperationCanceledException instead of rebooting.
            using PeriodicTimer timer = new PeriodicTimer(Time);
            bool ticked = await timer.WaitForNextTickAsync(token);
            if (ticked)
            {
                Logger.LogInformation("Перезавантажуємо термінал, бо не було дотиків {0} хвилин", Time.TotalMinutes);
                // тут просто рестарт а не шатдаун, бо його можуть притиками спинити. Шатдаун виконається по шедуллеру.
                SystemController.ExitSystem(RestartOptions.Reboot, quick: true);
            }
        }
        catch (OperationCanceledException)
        {
            // нормальное завершение
        }
    }
    
    public override void Setup(SystemTaskSetting setting)
        {
            base.Setup(setting);
            // If Options is not an integer, Time and preventRun keep their earlier values. On a
            // fresh instance that leaves preventRun true, so no reboot happens.
            if (int.TryParse(setting.Options, out int mins))
            {
                Time = TimeSpan.FromMinutes(mins);
                // For example, "1" gives one minute and stays blocked, while "2" gives two minutes
                // and allows the countdown.
                if (Time.TotalMinutes <= 1)
                {
                    preventRun = true;
                    Logger.LogWarning("Інтервал перезавантаження при відсутності дотиків має бути > 1 хвилини");
                    return ;
                }
                else
                {
                    preventRun = false;
                }
            }
        }
        
        protected override async Task EventStartedAsync()
        {
            // Starts the countdown without waiting for a touch, so an untouched terminal still
            // reboots Time after the task starts.
            RestartTimer();
            Logger.LogInformation("Моніторинг дотиків екрану увімкнено");
        }

        protected override async Task EventFinishedAsync()
        {
            // Activity events keep arriving after this, but RestartTimer ignores them once the
            // window has ended.
            _cts?.Cancel();
            Logger.LogInformation("Моніторинг дотиків екрану вимкнено");
        }

        public override void Abort()
        {
            base.Abort();
            // base.Abort stops the scheduling timers, and this line also stops a countdown that is
            // already running.
            _cts?.Cancel();
        }

        public override void Dispose()
        {
            base.Dispose();
            _cts?.Cancel();
            _cts?.Dispose();
            UserActivityService.OnActivity -= OnUserActivity;
        }

        public override string ToString() => "Перезавантаження термінала при відсутності дотиків.";
}
