
namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

/// <summary>
/// Service for monitoring shift changes and updating screen color.
/// Subscribes to ShiftStatusService and fires OnShiftChanged when shift changes.
/// </summary>
public interface IShiftScreenService : IDisposable
{
    /// <summary>
    /// Current shift status.
    /// </summary>
    string CurrentShift { get; }

    /// <summary>
    /// Screen background color based on current shift.
    /// </summary>
    string WrapperStyle { get; }

    /// <summary>
    /// Event fired when shift changes.
    /// </summary>
    event Func<string, Task>? OnShiftChanged;

    /// <summary>
    /// Start monitoring shift changes.
    /// </summary>
    void Start();

    /// <summary>
    /// Stop monitoring shift changes.
    /// </summary>
    void Stop();
}
