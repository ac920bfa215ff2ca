/*
 * Shared settings and callbacks for every pop-up model: display flags, timeout behaviour, and the
 * handlers that PopupBase and the concrete pop-ups invoke. Unless overridden, a pop-up times out
 * after 30 seconds and closes all pop-ups when it does.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

public abstract class BasePopupModel : IPopupModel
{
    public bool IsOverlay { get; set; }
    public bool UseActivityTracker { get; set; }
    
    public virtual bool UseAreYouHere { get; set; }
    
    public virtual bool  RedirectToHomeOnTimeout { get; init; }
    
    public virtual bool  ReturnToDefaultPage { get; init; }
    
    public virtual bool  DoNotCloseValidationVindow { get; init; }

    public virtual bool CloseAllPopupsOnTimeout { get; set; } = true;
    
    public EventCallback  OnTimeout { get; set; }
    
    public EventCallback OnClose { get; set; }
    public EventCallback OnOk { get; set; }
    /// <summary>
    /// Invoked synchronously by PopupBase after the base unload handling.
    /// </summary>
    public EventCallback OnUnloadAction { get; set; }
    
    public virtual TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(30);
}
