using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;

/// <summary>
/// Interface for popup model
/// </summary>
public interface IPopupModel
{
    /// <summary>
    /// Show overlay
    /// </summary>
    bool IsOverlay { get; set; }
    /// <summary>
    /// User activity tracker
    /// </summary>
    bool UseActivityTracker { get; set; }
    /// <summary>
    /// Close popup on timeout
    /// </summary>
    bool CloseAllPopupsOnTimeout { get; set; }
    /// <summary>
    /// Timeout of the popup
    /// </summary>
    TimeSpan Timeout { get; }
    /// <summary>
    /// User is here confirm
    /// </summary>
    bool UseAreYouHere { get; set; }
    /// <summary>
    /// Close popup with timeout and go to home page
    /// </summary>
    bool RedirectToHomeOnTimeout { get;  }
    /// <summary>
    /// Callback invoked on timeout
    /// </summary>
    EventCallback OnTimeout { get; set; }
    /// <summary>
    /// Keeps the validation window open
    /// </summary>
    bool DoNotCloseValidationVindow { get; init; }


}
