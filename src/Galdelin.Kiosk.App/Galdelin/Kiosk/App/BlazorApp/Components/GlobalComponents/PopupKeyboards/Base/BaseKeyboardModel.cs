/*
 * Carries what a popup keyboard takes from its caller: the input being edited, a payment, an
 * optional logo URL and callbacks raised on close, back and confirm. BaseInput casts Input with
 * as, so it is null for IInput types that are not BaseInput.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Number;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

public class BaseKeyboardModel : IPopupKeyboardModel
{
    #region Implementation of IPopupKeyboardModel

    public IInput Input { get; set; }
    public IClienveldeNix ClienveldeNix { get; set; }
    public string LogoImageUrl { get; set; }
     public BaseInput BaseInput =>  Input as BaseInput;
    public EventCallback OnClose { get; set; }
    public EventCallback OnBack { get; set; }
    public EventCallback OnNext { get; set; }

    #endregion
}
