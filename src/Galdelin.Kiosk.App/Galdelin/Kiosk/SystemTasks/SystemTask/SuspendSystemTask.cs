/*
 * Puts the system to sleep when its window begins and sets a wake-up time at the window's end.
 * When the window ends, it turns the monitor back on.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Galdelin.Kiosk.Utilities.Common.OSHelpers;
using Microsoft.Extensions.Logging;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class SuspendSystemTask : SystemTaskBase
{
    public SuspendSystemTask(ITimeChangeNotifier notifier, ILogger<SuspendSystemTask> logger, IDefaultPageWaiter defaultPageWaiter) : base(notifier, logger, defaultPageWaiter)
    {
    }
    
    protected override async Task EventStartedAsync()
    {
        Logger.LogInformation("Переведення системи в режим сну");
        // IntervalTimerInterval is the time left until EndTime. For a 22:00–06:00 window entered
        // at 22:00 it gives 24h − 22h + 6h = 8 hours, so the wake-up falls at 06:00.
        WakeUpController.SetWakeUpTime(DateTime.Now.AddMilliseconds(IntervalTimerInterval));
        
        SystemController.ExitSystem(RestartOptions.Suspend, quick: false);
    }
    
    protected override async  Task EventFinishedAsync()
    {
        Logger.LogInformation("Система виведена з режиму сну.");
        
        // Колись воно вешало термінал, то додав sleep
        Thread.Sleep(TimeSpan.FromSeconds(1));
        // Run by the base interval timer at the window's end, after the one-second pause above.
        MonitorController.TurnOn();
    }
    public override string ToString() => "Переведення системи в режим сну";
}
