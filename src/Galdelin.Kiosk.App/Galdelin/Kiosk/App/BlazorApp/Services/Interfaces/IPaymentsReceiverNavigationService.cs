namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

/// <summary>
/// Contract for navigation checks related to <c>Garvifen.BusinessObjects.PaymentData.State.PaymentsReceiverState</c>.
/// </summary>
/// <remarks>
/// Used by:
/// - payment input pages to catch service state changes that happen without session reload;
/// - <c>SessionNotifications</c> orchestration to centralize outage/error/reset redirect decisions.
/// </remarks>
public interface IPaymentsReceiverNavigationService
{
    /// <summary>
    /// Forces a state check and applies navigation policy immediately when a transition is detected.
    /// </summary>
    void CheckPage();
    /// <summary>
    /// Applies navigation policy based on the current state object.
    /// </summary>
    void LoadPageByState();
    /// <summary>
    /// Starts runtime listeners for state-changed and state-error events.
    /// </summary>
    void StartListening();

    /// <summary>
    /// Stops runtime listeners for state-changed and state-error events.
    /// </summary>
    void StopListening();
}
