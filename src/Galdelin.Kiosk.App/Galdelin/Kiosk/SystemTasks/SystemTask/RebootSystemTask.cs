/*
 * Reboots the terminal when its configured time of day comes; the dispatcher adds it by default as
 * a daily task at 03:00. When it fires, it waits once more, up to one minute, for the start screen
 * and then reboots.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.SystemEvent;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class RebootSystemTask : SystemTaskBase
{
    public RebootSystemTask(ITimeChangeNotifier notifier, ILogger<RebootSystemTask> logger, IUserActivityService userActivityService, IDefaultPageWaiter defaultPageWaiter) : base(notifier, logger, defaultPageWaiter)
    {
    }

    public override void Setup(SystemTaskSetting setting)
    {
        base.Setup(setting);
        // BeginTime is a TimeSpan, so the format escapes the colon to print hours and minutes.
        Logger.LogInformation($"Налаштовано завдання перезавантаження о {BeginTime:hh\\:mm}");
    }

    protected override async Task EventStartedAsync()
    {
        Logger.LogInformation($"Запущено завдання перезавантаження о {BeginTime:hh\\:mm}");
        // This wait comes on top of the base class wait for the start screen and is bounded to one
        // minute.
        await DefaultPageWaiter.WaitAsync(TimeSpan.FromMinutes(1));
        SystemController.ExitSystem(RestartOptions.Reboot, quick: true);
        await Task.CompletedTask;
    }

    protected override async Task EventFinishedAsync()
    {
        // Only reached for the Interval start type, because only that type arms the end-of-window
        // timer.
        Logger.LogInformation("Завдання перезавантаження завершено");
        await Task.CompletedTask;
    }

    public override string ToString() => "Щоденне перезавантаження термінала у заданий час.";
}
