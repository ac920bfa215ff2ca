/*
 * Records when the user last touched the interface and, on each Refresh, raises OnActivity with
 * that local time, which timeout services use to restart their timers.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.UserActivity;

public class UserActivityTracker : IUserActivityTracker, IUserActivityService, IDisposable
{
    public DateTime LastActivity { get; private set; } = DateTime.Now;
    
    public event Action? OnTimeout;
    public event Action<DateTime>? OnActivity;

    public void Refresh()
    {
        LastActivity = DateTime.Now;

        OnActivity?.Invoke(LastActivity);
    }


    public void Dispose() { }
}
