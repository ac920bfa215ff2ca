/*
 * Utility-account entry page: the customer types an account number on an on-screen text keyboard
 * and accepts the agreement before continuing. The text box and the keyboard share one
 * InputMediator, and the box's mask, pattern and length settings come from InputParamData. The
 * completion and agreement callbacks store their values in InputComplete and IsAgreed. Because
 * those callbacks are bound to this component, each one re-renders it, and the re-render
 * recomputes IsNextButtonDisabled for the footer. Next first runs the phone-number pre-check, and
 * requisites validation starts from the callback passed to it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.IconTextBox;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.TextAccountEnter
{
    [Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
    [Route("/Communal/CommunalTextAccountEnter")]
    public class CommunalTextAccountEnter : BaseCommunal
    {
        protected override bool ShowPreInfoMessageBox => true;

        [Inject]
        public IInputMediator InputMediator { get; set; } = default!;

        protected RegexInput? Input { get; set; }

        public bool InputComplete { get; set; } = false;

        /// <summary>
        /// For example, with the terms accepted but the number incomplete, Next stays disabled.
        /// Both values must be true.
        /// </summary>
        protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

        public async Task OnNext()
        {
            // BeginValidate runs only from inside the callback given to
            // CheckIfNeedEnterPhoneNumber, so it always follows that check.
            await PagePreValidator!.CheckIfNeedEnterPhoneNumber(async () =>
            {
                RequisitesValidator!.BeginValidate();
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers keep rising through the nested lambdas and must stay fixed per call
            // site so Blazor can diff renders.
            builder.OpenComponent<SectionContent>(0);
            // SectionContent moves these buttons into the footer section that the layout exposes,
            // not into this page's own markup.
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.CloseComponent();
                footer.AddMarkupContent(4, "\n    ");
                footer.OpenComponent<HomeButton>(5);
                footer.CloseComponent();
                footer.AddMarkupContent(6, "\n    ");
                footer.OpenComponent<OfferButton>(7);
                footer.CloseComponent();
                footer.AddMarkupContent(8, "\n    ");
                footer.OpenComponent<NextButton>(9);
                // The value is taken at render time, so it only changes after a re-render.
                footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
                footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\n\n");

            builder.OpenComponent<SectionContent>(13);
            builder.AddComponentParameter(14, "SectionId", ServiceHeader.HeaderTextBlockSection);
            // The header block goes into the layout's header section, and its text is looked up by
            // Uid with a default value.
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(16);
                header.AddComponentParameter(17, "Uid", 2696);
                header.AddComponentParameter(18, "DefaultValue", "НОМЕР ОСОБОВОГО РАХУНКУ");
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n\n\n");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(22, "b-7uun0q3ckb");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "stack-panel-vertical column-block");
            builder.AddAttribute(25, "b-7uun0q3ckb");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(28, "b-7uun0q3ckb");

            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "input-label");
            builder.AddAttribute(31, "b-7uun0q3ckb");
            // The label is the translated text with ":" passed to MakeInputLable.
            builder.AddContent(32, StringHelper.MakeInputLable(Translate(2695, "Text", null), ":"));
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n            ");

            builder.OpenComponent<IconExtTextBox>(34);
            builder.AddComponentParameter(35, "InputMediator", InputMediator);
            builder.AddComponentParameter(36, "HighlightHasError", true);
            builder.AddComponentParameter(37, "ContainerClass", "account-text-enter");
            // When InputParamData is null, every mask parameter is null, AutoShift is false and
            // InputIcon gets its default.
            builder.AddComponentParameter(38, "CompleteMask", InputParamData?.CompleteMask);
            builder.AddComponentParameter(39, "DisplayPattern", InputParamData?.DisplayPattern);
            builder.AddComponentParameter(40, "FullMask", InputParamData?.FullMask);
            builder.AddComponentParameter(41, "MaxChars", InputParamData?.MaxChars);
            builder.AddComponentParameter(42, "ProcessMask", InputParamData?.ProcessMask);
            builder.AddComponentParameter(43, "AutoShift", InputParamData?.AutoShift ?? false);
            builder.AddComponentParameter(44, "InputIcon", InputParamData?.InputIcon ?? default);
            builder.AddComponentParameter(45, "CueText", Translate(2697, "Text", "Введіть номер особового рахунку:"));
            builder.AddComponentParameter(46, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(47, "BindToProperty", "acc_number");
            builder.AddComponentParameter(48, "Name", "AgreementID");
            // InputComplete flows down here and comes back through IsCompleteChanged. Because the
            // callback targets this component, Next is re-evaluated on every change.
            builder.AddComponentParameter(49, "IsComplete", InputComplete);
            builder.AddComponentParameter(50, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
            {
                InputComplete = value;
            }));
            // Input is set only after the first render, so it is null before then.
            builder.AddComponentReferenceCapture(51, reference => Input = (IconExtTextBox)reference);
            builder.CloseComponent();
            // This closes the input-block div that wraps the label and the text box.
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n        ");

            builder.OpenComponent<TextKeyboard>(53);
            builder.AddComponentParameter(54, "InputMediator", InputMediator);
            // The keyboard's AutoShift comes from the same setting as the text box's, so the two
            // agree.
            builder.AddComponentParameter(55, "AutoShift", InputParamData?.AutoShift ?? false);
            builder.AddComponentParameter(56, "TargetIsNewWord", InputParamData?.IsNewWord ?? false);
            builder.CloseComponent();
            // This closes the column-block div that holds the input block and the keyboard.
            builder.CloseElement();
            builder.AddMarkupContent(57, "\n    ");

            builder.OpenComponent<AgreementSmall>(58);
            builder.AddComponentParameter(59, "CssClass", "big-panel background-transparent");
            builder.AddComponentParameter(60, "IsAgreed", IsAgreed);
            // Changing the agreement re-renders the page, and the re-render enables or disables
            // Next.
            builder.AddComponentParameter(61, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
            {
                IsAgreed = value;
            }));
            builder.CloseComponent();
            // This closes the outer content wrapper, so the agreement panel sits inside it.
            builder.CloseElement();
        }
    }
}
