/*
 * Tracks user activity through IUserActivityService, raises a parameterless OnTimeout event, and
 * can be disposed.
 */
using Galdelin.Kiosk.Interfaces.UI.UserActivity;

namespace Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;

/// <summary>
/// Provides a mechanism to track user activity and invoke a timeout action
/// if there is no activity for a specified duration.
/// </summary>
public interface IUserActivityTracker : IUserActivityService, IDisposable
{
    /// <summary>
    /// Event triggered when timeout exceeds
    /// </summary>
    event Action? OnTimeout;

    /// <summary>
    /// Synchronous with no arguments; the caller gets no result back.
    /// </summary>
    void Refresh();
}
