/*
 * Shows, before payment, the service name, account display data and a provider-supplied amount,
 * then the provider's message, all taken from the current payment. The Next button first removes
 * the payment's verification_required flag. If the flag was there and the context can be verified,
 * the verification manager shows its message and opens verification, and a callback marks the
 * payment and sets a global skip marker. When validation later completes and the base page
 * declines it, that marker is removed and the page goes straight to the summary or cash-acceptance
 * step. Without a flag or with verification unavailable, Next goes there directly.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.FamilnyjBalanceValidationInfo;

[Layout(typeof(ServicePageLayout))]
[Route("/MultiplyServices/FamilnyjBalanceValidationInfo")]
public class FamilnyjBalanceValidationInfoPage : InputPage
{
    /// <summary>
    /// Written as a bare attribute on every rendered element so this page's scoped style rules
    /// apply; new elements must carry it as well.
    /// </summary>
    private const string CssScope = "b-hivzxl244j";

    [Inject] public IVerificationManager VerificationManager { get; set; }
        
    /// <summary>
    /// Null when the context or its current item is absent; every value shown below reads through
    /// it with null-conditional access.
    /// </summary>
    protected Common.Interfaces.ClientService.IClienveldeNix Payment => ClienveldeNixsContext?.CurrentItem;
    protected string FamilnyjMessage => Payment?.Variables?.GetValueFor<string>("familnyj_message");
    /// <summary>
    /// Read as a ready-made string from the payment variables and shown as is, with no parsing or
    /// formatting; a missing entry gives null and an empty cell.
    /// </summary>
    protected string FamilnyjPaymentAmount => Payment?.Variables?.GetValueFor<string>("familnyj_payment_amount");

    private async Task OnNextAsync()
    {
        // The flag is removed before CanBeVerified is checked, so even when verification is
        // unavailable it is gone and a second click proceeds directly.
        if (ClienveldeNix.TryPopVariable<string>("verification_required", out _) && 
            ClienveldeNixsContext.CanBeVerified)
        {
            // The callback marks the payment with verification_required_used and leaves the global
            // marker that ValidationComplete looks for.
            await VerificationManager
                .ShowMessageBoxAndLoadStartVerificationPage(async () =>
                {
                    ClienveldeNix.Update("verification_required_used", "1");
                    // A context-wide value, so it survives leaving this page for verification and
                    // coming back.
                    ClienveldeNixsContext.GlobalVariables.SetValue("SkipFamilnyjAfterVerification", "1");
                });
        }
        else
        {
            NextClickInternal();
        }
    }

    /// <summary>
    /// Returns true when the event was handled, by the base page or by skipping ahead after
    /// verification.
    /// </summary>
    public override async Task<bool> ValidationComplete(Garvifen.BusinessObjects.Payments.ValidationEventArgs args)
    {
        // The base handling wins; the marker is checked only when it returns false.
        if (await base.ValidationComplete(args))
        {
            return true;
        }

        // Popping consumes the marker: the first validation after verification navigates and
        // returns true, and the next one finds no marker and returns false.
        if (ClienveldeNixsContext.GlobalVariables.TryPopVariable<string>("SkipFamilnyjAfterVerification",
                out var boolVal))
        {
            NextClickInternal();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shared forward step for the Next click and the post-verification skip.
    /// </summary>
    private void NextClickInternal()
    {
        UIManager.LoadSummaryOrReceivePaymentPage();
    }

    /// <summary>
    /// Blazor matches elements between renders by these fixed, increasing sequence numbers, so new
    /// markup needs numbers that keep the order and are not reused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The footer buttons and header text are handed to sections owned by the layout and header
        // rather than rendered inline.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderFooterButtons);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<SectionContent>(4);
        builder.AddComponentParameter(5, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderHeaderText);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(10, CssScope);

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "stack-panel-vertical column-block");
        builder.AddAttribute(13, CssScope);

        // Payment details block
        builder.OpenElement(14, "div");
        // First detail container: three key-value rows for service, account and amount.
        builder.AddAttribute(15, "class", "detail-container width-750");
        builder.AddAttribute(16, CssScope);

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "header-row");
        builder.AddAttribute(19, CssScope);
        builder.OpenComponent<Translate>(20);
        builder.AddComponentParameter(21, "Uid", 1211);
        // Fallback text for the translator; the header above uses the same translation id.
        builder.AddComponentParameter(22, "DefaultValue", "Реквізити платежу:");
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(23, $"\n            <div class=\"separator-line-secondary-3\" {CssScope}></div>\n            ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "detail-row-container");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "detail-row");
        builder.AddAttribute(29, CssScope);
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "key-column");
        builder.AddAttribute(32, CssScope);
        builder.OpenComponent<Translate>(33);
        builder.AddComponentParameter(34, "Uid", 1214);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n                    ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "value-column");
        builder.AddAttribute(38, CssScope);
        // Empty when there is no current payment or it has no service.
        builder.AddContent(39, Payment?.Service?.Name);
        builder.CloseElement();
        builder.CloseElement();

        // Separator between rows; it carries the scope attribute inside the raw markup string
        // because AddMarkupContent bypasses AddAttribute.
        builder.AddMarkupContent(40, $"\n                <div class=\"detail-row-separator\" {CssScope}></div>\n                ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "detail-row");
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "key-column");
        builder.AddAttribute(46, CssScope);
        builder.OpenComponent<Translate>(47);
        builder.AddComponentParameter(48, "Uid", 810);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n                    ");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "value-column");
        builder.AddAttribute(52, CssScope);
        // Account or identifier text exactly as the payment object presents it.
        builder.AddContent(53, Payment?.DisplayData);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(54, $"\n                <div class=\"detail-row-separator\" {CssScope}></div>\n                ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "detail-row");
        builder.AddAttribute(57, CssScope);
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "key-column");
        builder.AddAttribute(60, CssScope);
        builder.OpenComponent<Translate>(61);
        builder.AddComponentParameter(62, "Uid", 1207);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n                    ");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "value-column");
        builder.AddAttribute(66, CssScope);
        // The provider's amount string, not a computed sum.
        builder.AddContent(67, FamilnyjPaymentAmount);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the row container and the payment details container before the message block
        // opens.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n\n        ");

        // Provider message block
        builder.OpenElement(69, "div");
        // Second detail container, holding only the provider's message.
        builder.AddAttribute(70, "class", "detail-container width-750");
        builder.AddAttribute(71, CssScope);

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "header-row");
        builder.AddAttribute(74, CssScope);
        builder.OpenComponent<Translate>(75);
        builder.AddComponentParameter(76, "Uid", 1208);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(77, $"\n            <div class=\"separator-line-secondary-3\" {CssScope}></div>\n            ");

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "detail-row-container");
        builder.AddAttribute(80, CssScope);

        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "detail-row");
        builder.AddAttribute(83, CssScope);

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "value-column multiline");
        builder.AddAttribute(86, CssScope);
        // A null message renders an empty cell.
        builder.AddContent(87, FamilnyjMessage);
        builder.CloseElement();

        // Closes, innermost first, the detail row, row container, message container, column block
        // and content wrapper.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Back, home and offer buttons, then Next, whose disabled flag comes from the base page and
    /// whose click runs OnNextAsync.
    /// </summary>
    private void RenderFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\n    ");
        builder.OpenComponent<HomeButton>(2);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n    ");
        builder.OpenComponent<OfferButton>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenComponent<NextButton>(6);
        builder.AddComponentParameter(7, "Disabled", IsNextButtonDisabled);
        // Binding the callback to this page makes it re-render once the async handler completes.
        builder.AddComponentParameter(8, "OnClickAction", EventCallback.Factory.Create(this, OnNextAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it touches no page state.
    /// </summary>
    private static void RenderHeaderText(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "Uid", 1211);
        builder.CloseComponent();
    }
}
