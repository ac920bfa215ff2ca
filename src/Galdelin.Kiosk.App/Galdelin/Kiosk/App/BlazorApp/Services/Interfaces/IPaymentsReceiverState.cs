namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

/// <summary>
/// Abstraction over payment receiver state flags.
/// </summary>
/// <remarks>
/// Used by payment screens and notification handlers to react to Unavailable/Error transitions
/// without direct coupling to the concrete state singleton implementation.
/// </remarks>
public interface IPaymentsReceiverState
{
    /// <summary>
    /// Indicates whether receiver service is currently in unavailable mode.
    /// </summary>
    bool IsUnavailable { get; }

    /// <summary>
    /// Raised when receiver state changes from available to unavailable and active payment pages must be closed.
    /// </summary>
    event EventHandler? StateChanged;

    /// <summary>
    /// Raised immediately when receiver enters error mode in notification flow.
    /// </summary>
    event EventHandler? StateError;

    /// <summary>
    /// Refreshes availability state of underlying services and updates unavailable flag.
    /// </summary>
    void UpdateIsUnavailable();
}
