/*
 * System task that hibernates the machine after arming a wake-up timer for the base class's
 * IntervalTimerInterval, in milliseconds from now. When the task finishes it turns the monitor
 * back on.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Galdelin.Kiosk.Utilities.Common.OSHelpers;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class HibernateSystemTask(ITimeChangeNotifier notifier,
                                 ILogger<HibernateSystemTask> logger,
                                 IDefaultPageWaiter defaultPageWaiter)
    : SystemTaskBase(notifier,  logger, defaultPageWaiter)
{
    protected override async Task EventStartedAsync()
    {
        Logger.LogInformation("Переведення системи в режим гібернації.");
        // The wake time is set before the exit call, because hibernation stops the process from
        // running any later code.
        WakeUpController.SetWakeUpTime(DateTime.Now.AddMilliseconds(IntervalTimerInterval));
        SystemController.ExitSystem(RestartOptions.Hibernate, false);
    }

    protected override async Task EventFinishedAsync()
    {
        Logger.LogInformation("Система виведена з режиму гібернації.");
        MonitorController.TurnOn();
    }
    
    public override string ToString()
    {
        return "Переведення системи в режим гібернації.";
    }
}
