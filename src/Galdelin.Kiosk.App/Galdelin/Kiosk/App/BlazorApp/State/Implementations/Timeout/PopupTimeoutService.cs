/*
 * A popup inactivity timer whose activity restarts are off by default and are switched on for each
 * popup.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;

public class PopupTimeoutService : TimeoutService
{
    protected override bool UseActivityTracker { get; set; }

    public PopupTimeoutService(ILogger<PopupTimeoutService> logger, IUserActivityTracker userActivityTracker, ITimeChangeNotifier timeChangeNotifier) : base(logger, userActivityTracker, timeChangeNotifier) {}
    
    public void StartPopup(TimeSpan timeout, bool useAreYouHere = false, bool useActivityTracker = false)
    {
        // Either flag lets user activity restart the timer; the value stays until the next
        // StartPopup, because the base Start calls never touch it.
        UseActivityTracker = useAreYouHere || useActivityTracker;
        
        Start(timeout, true);
    }
}
