/*
 * Popup model for the limit choice, holding one callback per option. It defaults to returning to
 * the default page and going home on timeout.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.SelectLimit;

public class SelectLimitModel : BasePopupModel
{
    public override bool ReturnToDefaultPage { get; init; } = true;

    public override bool RedirectToHomeOnTimeout { get; init; } = true;

    /// <summary>
    /// An unset EventCallback is empty, so invoking it does nothing.
    /// </summary>
    public EventCallback WithoutVerification { get; set; }
    public EventCallback WithVerification { get; set; }
}
