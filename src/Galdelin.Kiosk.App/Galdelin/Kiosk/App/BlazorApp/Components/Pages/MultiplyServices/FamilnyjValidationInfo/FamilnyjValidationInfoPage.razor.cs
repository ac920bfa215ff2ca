/*
 * Shows a provider message, taken from the current payment's variables, below the shared payment
 * details component, and decides where the Next button leads. A click removes the payment's
 * verification_required flag. If the flag was there and the context can be verified, the
 * verification manager shows its message and opens verification, and the callback marks the
 * payment and sets a global skip marker. When validation later completes and the base page does
 * not handle it, the marker is removed and the page moves straight on to the summary or
 * cash-acceptance step instead of showing again.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetails;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.FamilnyjValidationInfo;

[Layout(typeof(ServicePageLayout))]
[Route("/MultiplyServices/FamilnyjValidationInfo")]
public class FamilnyjValidationInfoPage : InputPage
{
    /// <summary>
    /// Added as a bare attribute to every element this page renders, so the page's scoped style
    /// rules match them; any new element needs it too.
    /// </summary>
    private const string CssScope = "b-xt3fg5gxwe";

    [Inject] public IVerificationManager VerificationManager { get; set; }
        
    /// <summary>
    /// Null when the context or its current item is missing, which is why every reader uses
    /// null-conditional access.
    /// </summary>
    protected Common.Interfaces.ClientService.IClienveldeNix Payment => ClienveldeNixsContext?.CurrentItem;
    /// <summary>
    /// Null when there is no current payment, no variables or no familnyj_message entry; the
    /// message cell then renders empty.
    /// </summary>
    protected string FamilnyjMessage => Payment?.Variables?.GetValueFor<string>("familnyj_message");

    private async Task OnNextAsync()
    {
        // The left operand always runs first, so the flag is removed even when CanBeVerified is
        // false; any later click takes the else branch.
        if (ClienveldeNix.TryPopVariable<string>("verification_required", out _) && 
            ClienveldeNixsContext.CanBeVerified)
        {
            // The callback records on the payment that verification was used and leaves a global
            // marker that ValidationComplete checks afterwards.
            await VerificationManager
                .ShowMessageBoxAndLoadStartVerificationPage(async () =>
                {
                    ClienveldeNix.Update("verification_required_used", "1");
                    // Kept in the context's global variables rather than on the payment, so it
                    // outlives this page instance until it is removed.
                    ClienveldeNixsContext.GlobalVariables.SetValue("SkipFamilnyjAfterVerification", "1");
                });
        }
        else
        {
            NextClickInternal();
        }
    }

    /// <summary>
    /// Returns true when the finished validation was handled, either by the base page or by moving
    /// on after verification.
    /// </summary>
    public override async Task<bool> ValidationComplete(Garvifen.BusinessObjects.Payments.ValidationEventArgs args)
    {
        // The base page gets the first chance; the skip marker is checked only when it declines.
        if (await base.ValidationComplete(args))
        {
            return true;
        }

        // Popping removes the marker, so only the first validation after verification skips this
        // page: with the marker set, this call navigates and returns true, and a later validation
        // finds nothing and returns false.
        if (ClienveldeNixsContext.GlobalVariables.TryPopVariable<string>("SkipFamilnyjAfterVerification",
                out var boolVal))
        {
            NextClickInternal();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The one forward step, shared by the Next click and the post-verification path.
    /// </summary>
    private void NextClickInternal()
    {
        UIManager.LoadSummaryOrReceivePaymentPage();
    }

    /// <summary>
    /// Sequence numbers are fixed and rise in source order because Blazor compares render trees by
    /// them; keep them unique and ordered when adding markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Footer buttons and header text go into sections that the layout and header render, not
        // into this page's own markup.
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

        // Shared component placed above the provider message block.
        builder.OpenComponent<PaymentDetailsDisplayer>(14);
        builder.AddComponentParameter(15, "CssClass", "width-750");
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n        ");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "detail-container width-750");
        builder.AddAttribute(19, CssScope);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "header-row");
        builder.AddAttribute(22, CssScope);
        builder.OpenComponent<Translate>(23);
        builder.AddComponentParameter(24, "Uid", 1208);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(25, $"\n            <div class=\"separator-line-secondary-3\" {CssScope}></div>\n            ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "detail-row-container");
        builder.AddAttribute(28, CssScope);

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "detail-row");
        builder.AddAttribute(31, CssScope);

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "value-column multiline");
        builder.AddAttribute(34, CssScope);
        // A null message leaves this cell empty.
        builder.AddContent(35, FamilnyjMessage);
        builder.CloseElement();

        // Closes, innermost first, the detail row, row container, detail container, column block
        // and content wrapper.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the back, home and offer buttons, then a Next button whose disabled state comes from
    /// the base page and whose click runs OnNextAsync.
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
        // Creating the callback with this as receiver makes the page re-render after the async
        // handler finishes.
        builder.AddComponentParameter(8, "OnClickAction", EventCallback.Factory.Create(this, OnNextAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it reads no page state and only renders the translated header.
    /// </summary>
    private static void RenderHeaderText(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "Uid", 1211);
        builder.CloseComponent();
    }
}
