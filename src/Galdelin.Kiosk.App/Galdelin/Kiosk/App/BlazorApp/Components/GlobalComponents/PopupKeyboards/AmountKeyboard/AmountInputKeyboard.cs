/*
 * Drives a popup where the customer types a payment amount on an on-screen number pad, and checks
 * the amount against limits as they type. After the first render it reads the minimum and maximum
 * from the attached amount box or from the current payment, and decides whether the input may show
 * a decimal dot. Each amount change from UserMoneyInput enables or disables Next, may reject an
 * amount over the unverified cash limit, or leaves the popup for identity verification when the
 * service maximum is passed. On Next, the typed text is stored either into a payment variable or
 * into the attached input.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.AmountKeyboard;

public class AmountInputKeyboard : PopupKeyboardBase<AmountInputKeyboardModel>
{
    public PopupServicePageLayout Layout;
    [Inject] public IInputMediator InputMediator { get; set; }
    [Inject] public IVerificationManager VerificationManager { get; set; }

    /// <summary>
    /// The money input captured from the render tree, or null when Input holds another kind of
    /// input.
    /// </summary>
    protected UserMoneyInput InputMoneyInput => Input as UserMoneyInput;
    /// <summary>
    /// The attached amount box, if there is one; when it is null, the limits and the commissions
    /// flag come from the current payment instead.
    /// </summary>
    protected AmountTextBox AmountInput => AttachedInput as AmountTextBox;
    protected override bool IsNextButtonDisabled => NextButtonDisabled;
    /// <summary>
    /// Starts false, so Next is enabled until the first amount change is checked.
    /// </summary>
    protected bool NextButtonDisabled { get; set; }


    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
        // Done only on the first render because Input is assigned by the reference capture during
        // that render, so UpdateUseDot can only inspect it afterwards. No re-render is requested
        // here; the limits take effect in the next amount check.
        if (firstRender)
        {
            UpdateUseDot();
            Model.PayMin = AmountInput?.PayMin ?? ClienveldeNixsContext.CurrentItem.PayMin;
            // Without an attached box, the upper limit is the verification cash maximum meant for
            // display, not the service's own PayMax. OnMoneyInputChanged checks the service's
            // PayMax separately.
            Model.PayMax = AmountInput?.PayMax ?? ClienveldeNixsContext.CurrentItem.VerificationMaxPossibleCashWithoutComissionToShow;
            Model.ShowCommissionsGrid = AmountInput?.ShowCommissionsGrid == true;
        }
    }

    private void UpdateUseDot()
    {
        // A dot setting already on the input wins; only when there is none is it derived from the
        // mask.
        if (Input?.UseDot != null)
        {
            return;
        }

        bool useDot = false;
        try
        {
            // The mask allows a decimal dot if the sample "1.2" matches it. Any exception, such as
            // a missing input or a null or invalid mask, counts as no dot.
            useDot = Regex.IsMatch("1.2", Input.CompleteMask);
        }
        catch (Exception)
        {
            useDot = false;
        }

        // The result goes to the shared mediator, which the input and the number pad both receive
        // in BuildRenderTree.
        InputMediator.UseDot = useDot;
    }

    public override async Task OnBack()
    {
        await base.OnBack();
    }

    public override async Task OnNext()
    {
        if (Input != null)
        {
            Logger.LogInformation($"Збереження введеної суми: ({Input.Name}) [{HeaderMessage}] => {Input.Content}");
            // A virtual attached input has no field to write to, so the text is saved as an
            // Input-type payment variable named by BindToProperty. Without a name or a payment,
            // nothing is stored.
            if (AttachedInput.IsVirtualComponent)
            {
                var variableName = AttachedInput.BindToProperty;
                if (!string.IsNullOrEmpty(variableName) && Payment is not null)
                {
                    Payment.Variables.Update(variableName, Input.Text, VariableType.Input);
                }
            }
            else
            {
                // A real attached input gets the trimmed text. base.OnNext runs afterwards in
                // every case, even when there is no input.
                await AttachedInput.SetContent(InputMoneyInput.Text.Trim());
            }
        }
        await base.OnNext();
    }

    public override async Task OnClose()
    {
        await base.OnClose();
    }

    /// <summary>
    /// Called with the parsed amount on every change. Example with PayMin 10 and PayMax 1000: 500
    /// enables Next, while 0 and 5 disable it. 1500 disables it too, and if it also exceeds the
    /// payment's unverified cash limit and the client can't be verified, the limit message is
    /// shown, the field is cleared and the method ends here.
    /// </summary>
    private async Task OnMoneyInputChanged(decimal args)
    {
        var isInLimits = args is not 0
                         && args >= Model.PayMin
                         && args <= Model.PayMax;

        if (isInLimits)
        {
            if (NextButtonDisabled)
            {
                NextButtonDisabled = false;
                await StateHasChangedOnUi();
            }
        }
        else
        {
            // Re-renders only when the state actually flips, so repeated out-of-range keystrokes
            // don't trigger extra renders.
            if (NextButtonDisabled != !isInLimits)
            {
                NextButtonDisabled = !isInLimits;
                await StateHasChangedOnUi();
            }

            if (args > Payment.VerificationMaxPossibleCashWithoutComission && !ClienveldeNixsContext.CanBeVerified)
            {
                UIManager.ShowMessageBoxLimitExceeded();
                await InputMoneyInput.ClearAll();
                return;
            }
        }

        // In-range amounts reach this check too. When the amount passes the service's own PayMax
        // and verification is possible, the popup goes back, the verification page is loaded, and
        // the entered cash and input amounts on the payment are cleared.
        var serviceData = Payment.ServiceData;
        if (serviceData.PayMax.HasValue && args > serviceData.PayMax.Value && ClienveldeNixsContext.CanBeVerified)
        {
            await OnBack();
            await VerificationManager.LoadStartVerificationPage();
            Payment.UserMoneyCash = null;
            Payment.UserMoneyInput = null;
        }
    }

    /// <summary>
    /// The layout exposes named sections, and each SectionContent below fills one of them by
    /// SectionId: footer buttons, header icon or header text. The body holds the input, the
    /// optional commission details and the number pad.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupServicePageLayout>(0);
        builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        builder.AddAttribute(2, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<SectionContent>(3);
            body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddAttribute(5, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(6);
                footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
                footer.CloseComponent();
                footer.AddMarkupContent(8, "\n            ");
                footer.OpenComponent<NextButton>(9);
                // Read on every render, so the flag set in OnMoneyInputChanged shows up after
                // StateHasChangedOnUi.
                footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
                footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                footer.CloseComponent();
            }));
            body.CloseComponent();

            // The header icon section is filled only when the model has a logo URL.
            if (!string.IsNullOrEmpty(Model.LogoImageUrl))
            {
                body.OpenComponent<SectionContent>(12);
                body.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
                body.AddAttribute(14, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.OpenElement(15, "div");
                    icon.AddAttribute(16, "class", "header-logo-image");
                    icon.AddAttribute(17, "style", "background-image: " + CssHelper.NormalizeUrl(Model.LogoImageUrl));
                    icon.AddAttribute(18, "b-afwrhq9wqw");
                    icon.CloseElement();
                }));
                body.CloseComponent();
            }

            body.OpenComponent<SectionContent>(19);
            body.AddComponentParameter(20, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            body.AddAttribute(21, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(22, HeaderMessage);
            }));
            body.CloseComponent();
            body.AddMarkupContent(23, "\n\n        ");

            body.OpenElement(24, "div");
            body.AddAttribute(25, "class", "service-page-content-wrapper max-heigth-690");
            body.AddAttribute(26, "b-afwrhq9wqw");

            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "service-page-left-section");
            body.AddAttribute(29, "b-afwrhq9wqw");
            // The input and NumberKeyboard share InputMediator, so keys pressed on the pad reach
            // this input. Entry is capped at 7 characters.
            body.OpenComponent<UserMoneyInput>(30);
            body.AddComponentParameter(31, "InputMediator", InputMediator);
            body.AddComponentParameter(32, "MoneyInputChanged", EventCallback.Factory.Create<decimal>(this, OnMoneyInputChanged));
            body.AddComponentParameter(33, "MaxChars", (int?)7);
            body.AddComponentParameter(34, "CssClass", "");
            body.AddComponentReferenceCapture(35, value => Input = (UserMoneyInput)value);
            body.CloseComponent();
            body.AddMarkupContent(36, "\n\n                ");

            body.OpenElement(37, "div");
            body.AddAttribute(38, "class", "service-page-left-section-under-input width-660");
            body.AddAttribute(39, "b-afwrhq9wqw");
            // The flag is set from the attached box after the first render. The sum, commission
            // and total come from the payment as it stands at render time, and a missing input
            // amount is shown as 0.
            if (Model.ShowCommissionsGrid)
            {
                body.OpenComponent<PageSumDetailsDispalyer>(40);
                body.AddComponentParameter(41, "Sum", Payment.UserMoneyInput.GetValueOrDefault());
                body.AddComponentParameter(42, "CommissionSum", Payment.CommissionByPaySum);
                body.AddComponentParameter(43, "TotalSum", Payment.PaySumWithCommission);
                body.CloseComponent();
                body.AddMarkupContent(44, "\n                        ");
                body.OpenComponent<CommissionDisplayer>(45);
                body.AddComponentParameter(46, "Payment", Payment);
                body.CloseComponent();
            }
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(47, "\n            ");

            body.OpenElement(48, "div");
            body.AddAttribute(49, "class", "service-page-right-section");
            body.AddAttribute(50, "b-afwrhq9wqw");
            body.OpenComponent<NumberKeyboard>(51);
            body.AddComponentParameter(52, "InputMediator", InputMediator);
            body.AddComponentParameter(53, "UseDot", true);
            body.CloseComponent();
            body.CloseElement();

            body.CloseElement();
        }));
        builder.CloseComponent();
    }

}

/// <summary>
/// Carries the limits and the commissions flag, filled in after the first render. PayMin and PayMax
/// bound the amounts that enable Next.
/// </summary>
public class AmountInputKeyboardModel : BaseKeyboardModel
{
    public decimal PayMin { get; set; }
    public decimal PayMax { get; set; }
    public bool ShowCommissionsGrid { get; set; }
}
