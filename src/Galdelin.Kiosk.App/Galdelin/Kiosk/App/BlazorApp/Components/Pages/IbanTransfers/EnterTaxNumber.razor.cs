/*
 * Code-behind for the recipient tax-number page, whose masked input and on-screen keypad share the
 * injected InputMediator. The Next button unlocks only once consent is given and the input reports
 * a complete value.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers;

[Layout(typeof(ServicePageLayout))]
public partial class EnterTaxNumber : PageBase
{
    [Inject]
    public IInputMediator InputMediator { get; set; }

    protected override string InputName => "PayerInn";

    protected RegexInput? Input { get; set; }

    public bool InputComplete { get; set; }

    /// <summary>
    /// Both flags come from two-way bindings: IsAgreed from AgreementSmall, and InputComplete from
    /// the input.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    /// <summary>
    /// The server's request for the tax number is taken off before validation, as IbanEnter does
    /// with its own, so the validation's end does not open this page again.
    /// </summary>
    public override Task OnNext()
    {
        ClienveldeNix.Remove(ValidationDataKey.IbanTransfers.NeedShowTaxNumEnterPage);
        return base.OnNext();
    }
}
