/*
 * Powers the terminal off when its scheduled start fires, after the base class has waited for the
 * start screen. EventFinishedAsync is not overridden, so the end of an interval does nothing here.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Microsoft.Extensions.Logging;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class ShutdownSystemTask : SystemTaskBase
{
    public ShutdownSystemTask(ITimeChangeNotifier notifier, ILogger<ShutdownSystemTask> logger, IDefaultPageWaiter defaultPageWaiter) : base(notifier, logger, defaultPageWaiter)
    {
    }

    protected override async Task EventStartedAsync()
    {
        Logger.LogInformation("Вимкнення терміналу");
        SystemController.ExitSystem(RestartOptions.Shutdown, quick: true);
    }
    public override string ToString() => "Вимкнення терміналу";
}
