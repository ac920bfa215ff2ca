/*
 * Page where the customer enters an account login on an on-screen keyboard and ticks an agreement
 * panel before going on. The render tree fills the layout's footer and header sections, then lays
 * out a labelled masked text box, a text keyboard and the agreement panel. The text box reports
 * into InputComplete and the agreement panel into IsAgreed through change callbacks, and only
 * those two values decide whether Next is enabled. Pressing Next passes control to
 * PagePreValidator, which is handed the start of requisite validation as a callback.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Login;

[Layout(typeof(Layout.ServicePageLayout))]
[Route("/Login/CredentialsEnter")]
public class CredentialsEnter : InputPage
{
    /// <summary>
    /// Blazor CSS isolation matches on this attribute, and every element below carries it so the
    /// page's scoped styles apply. It has to match the scope in the compiled stylesheet.
    /// </summary>
    private const string CssScope = "b-gqn078xc2z";

    protected override bool ShowPreInfoMessageBox => true;

    /// <summary>
    /// Example: the text is complete but the terms are not ticked, so !IsAgreed is true and Next
    /// stays disabled. Both flags must be true to enable it.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    private async Task OnNext()
    {
        // RequisitesValidator.BeginValidate is reached only through the callback passed here, so
        // CheckIfNeedEnterPhoneNumber governs whether validation starts.
        await PagePreValidator.CheckIfNeedEnterPhoneNumber(async () =>
        {
            RequisitesValidator.BeginValidate();
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Footer buttons are rendered into the layout's FooterButtonsSection rather than in place.
        // The sequence numbers are fixed literals that Blazor uses to diff renders, so they must
        // stay unique and ascending when lines are added.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", new RenderFragment(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.AddComponentParameter(4, "Command", WindowCommands.ReturnFromServiceCommandCreate(this));
            footer.CloseComponent();
            footer.AddMarkupContent(5, "\n    ");
            footer.OpenComponent<HomeButton>(6);
            footer.CloseComponent();
            footer.AddMarkupContent(7, "\n    ");
            footer.OpenComponent<OfferButton>(8);
            footer.CloseComponent();
            footer.AddMarkupContent(9, "\n    ");
            footer.OpenComponent<NextButton>(10);
            footer.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n\n");

        builder.OpenComponent<SectionContent>(14);
        builder.AddComponentParameter(15, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(16, "ChildContent", new RenderFragment(header =>
        {
            header.OpenComponent<Translate>(17);
            // Header text comes from translation uid 900 with a fixed fallback. The input label
            // below reads the same uid 900, key "Text", and StringHelper.MakeInputLable appends a
            // colon.
            header.AddComponentParameter(18, "Uid", 900);
            header.AddComponentParameter(19, "DefaultValue", "Введіть логін, на який будуть зараховані кошти");
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\n\n\n");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(23, CssScope);

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "stack-panel-vertical column-block");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "stack-panel-vertical input-block");
        builder.AddAttribute(29, CssScope);

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "input-label");
        builder.AddAttribute(32, CssScope);
        builder.AddContent(33, StringHelper.MakeInputLable(Translate(900, "Text"), ":"));
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n            ");

        builder.OpenComponent<ExtTextBox>(35);
        builder.AddComponentParameter(36, "InputMediator", InputMediator);
        builder.AddComponentParameter(37, "HighlightHasError", true);
        builder.AddComponentParameter(38, "CssClass", "");
        // Mask and length settings use null-conditional access on InputParamData, so when it is
        // null the box gets null masks and AutoShift falls back to false.
        builder.AddComponentParameter(39, "CompleteMask", InputParamData?.CompleteMask);
        builder.AddComponentParameter(40, "DisplayPattern", InputParamData?.DisplayPattern);
        builder.AddComponentParameter(41, "FullMask", InputParamData?.FullMask);
        builder.AddComponentParameter(42, "MaxChars", InputParamData?.MaxChars);
        builder.AddComponentParameter(43, "ProcessMask", InputParamData?.ProcessMask);
        builder.AddComponentParameter(44, "AutoShift", InputParamData?.AutoShift ?? false);
        builder.AddComponentParameter(45, "EnableHorizontalAutoscroll", true);
        builder.AddComponentParameter(46, "BindToProperty", "acc_number");
        builder.AddComponentParameter(47, "Name", "AgreementID");
        builder.AddComponentParameter(48, "IsComplete", InputComplete);
        // The text box reports completeness here and sets InputComplete. Because the EventCallback
        // is created with this page as receiver, the page re-renders and Next's Disabled value is
        // recomputed.
        builder.AddComponentParameter(49, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
        // Input holds the rendered ExtTextBox instance and is assigned only once that component
        // has rendered.
        builder.AddComponentReferenceCapture(50, value => Input = (ExtTextBox)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(51, "\n        ");

        // The keyboard gets the same InputMediator instance as the text box and the same AutoShift
        // fallback. Its word-start state and language are also read from InputParamData.
        builder.OpenComponent<TextKeyboard>(52);
        builder.AddComponentParameter(53, "InputMediator", InputMediator);
        builder.AddComponentParameter(54, "AutoShift", InputParamData?.AutoShift ?? false);
        builder.AddComponentParameter(55, "TargetIsNewWord", InputParamData?.IsNewWord ?? false);
        builder.AddComponentParameter(56, "Language", InputParamData?.Culture);
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(57, "\n    ");

        builder.OpenComponent<AgreementSmall>(58);
        builder.AddComponentParameter(59, "CssClass", "big-panel");
        // The agreement panel reports changes into IsAgreed in the same way as the text box, and
        // that value feeds IsNextButtonDisabled.
        builder.AddComponentParameter(60, "IsAgreed", IsAgreed);
        builder.AddComponentParameter(61, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
