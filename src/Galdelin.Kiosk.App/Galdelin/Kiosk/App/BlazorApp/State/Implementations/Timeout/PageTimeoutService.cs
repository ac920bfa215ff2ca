/*
 * A page inactivity timer that adds nothing to TimeoutService, so user activity restarts it before
 * its half point, as the base default allows.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;

public class PageTimeoutService : TimeoutService
{
    public PageTimeoutService(ILogger<PopupTimeoutService> logger, IUserActivityTracker userActivityTracker, ITimeChangeNotifier timeChangeNotifier) : base(logger, userActivityTracker, timeChangeNotifier) {}
}
