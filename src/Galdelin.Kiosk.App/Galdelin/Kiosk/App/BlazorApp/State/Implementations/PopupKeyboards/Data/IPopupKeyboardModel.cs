/*
 * Carries what a popup keyboard needs: the input, its BaseInput view, the client payment, a logo
 * URL and close, back and next callbacks.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards.Data;

public interface IPopupKeyboardModel
{
    IInput Input { get; set; }
    /// <summary>
    /// Read-only, unlike Input.
    /// </summary>
    BaseInput BaseInput { get; }
    IClienveldeNix ClienveldeNix { get; set; }
    EventCallback OnClose { get; set; }
    EventCallback OnBack { get; set; }
    EventCallback OnNext { get; set; }
    string LogoImageUrl { get; set; }
}
