/*
 * A routed page that asks for a phone number, with its markup built by hand in BuildRenderTree.
 * The footer buttons and the header text are sent into the layout's named sections, while the main
 * area holds a PhoneInput and a NumberKeyboard that share the injected InputMediator. PhoneInput
 * reports whether the number is complete through IsCompleteChanged. That report sets
 * InputComplete, which drives IsNextButtonDisabled and so the Next button. Back runs a
 * caller-supplied OnBackAction when one exists, and otherwise navigates back.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Controls.Inputs.Factory;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.PhoneEnter
{
    [Route("/MiddlewarePages/PhoneEnter")]
    [Layout(typeof(ServicePageLayout))]
    public partial class PhoneEnterPage : PageBase
    {
        [Inject]
        public IInputMediator InputMediator { get; set; }

        [Inject]
        public IDBServices DBServices { get; set; }

        [Inject]
        public IButtonsRepository ButtonsRepository { get; set; }

        [Inject]
        public IMapper Mapper { get; set; }

        protected override string InputName => "Phone";

        protected PhoneInput PhoneInput { get; set; }
        /// <summary>
        /// Starts false, so Next stays disabled until PhoneInput reports a complete number.
        /// </summary>
        public bool InputComplete { get; set; } = false;

        protected override bool IsNextButtonDisabled => !InputComplete;


        public async Task OnBack()
        {
            // A back action supplied in the page parameters takes over completely. Navigation
            // happens only when none is set.
            var onBackAction = PageParamsBase.OnBackAction;
            if (onBackAction != null)
            {
                await Galdelin.Kiosk.CommonExtentions.ExtensionHelpers.TaskHelper.InvokeNullable(onBackAction);
                return;
            }

            UIManager.NavigateBack();
        }

        /// <summary>
        /// Each sequence number is fixed to its position in this code and must not change between
        /// renders, because Blazor diffs the tree by these numbers. The gaps, 3–12 and 17–19, are
        /// used by BuildFooterButtons and BuildHeaderText.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The footer buttons are not rendered here. This content is placed into the layout's
            // footer section.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildFooterButtons));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n\n");

            builder.OpenComponent<SectionContent>(14);
            builder.AddComponentParameter(15, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(16, "ChildContent", new RenderFragment(BuildHeaderText));
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n\n\n");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "service-page-content-wrapper max-heigth-690");
            // The bare attribute marks elements so this component's isolated CSS rules match them.
            // It recurs on every element for the same reason.
            builder.AddAttribute(23, "b-eic53hg64t");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "service-page-left-section");
            builder.AddAttribute(26, "b-eic53hg64t");

            builder.OpenComponent<PhoneInput>(27);
            // With no InputParamData the pattern is null. Otherwise Mask passes through
            // GetValueOrDefault with the fixed pattern as its default.
            builder.AddComponentParameter(28, "DisplayPattern",
                InputParamData == null
                    ? null
                    : Galdelin.Kiosk.Utilities.ExtensionHelpers.ValueOrDefault.GetValueOrDefault(InputParamData.Mask, "+38 (000) 000 00 00"));
            builder.AddComponentParameter(29, "Codes", InputParamData?.Codes);
            builder.AddComponentParameter(30, "InputMediator", InputMediator);
            builder.AddComponentParameter(31, "BindToProperty", "tel_number");
            builder.AddComponentParameter(32, "CssClass", "");
            builder.AddComponentParameter(33, "IsComplete", InputComplete);
            // Because the callback is bound to this page, Blazor re-renders the page after it
            // runs, and the footer receives the new Disabled value.
            builder.AddComponentParameter(34, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
            // PhoneInput is assigned only after the first render, so it is null before then.
            builder.AddComponentReferenceCapture(35, value => PhoneInput = (PhoneInput)value);
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\n\n        ");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "service-page-left-section-under-input width-660");
            builder.AddAttribute(39, "b-eic53hg64t");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "service-page-left-section-under-input-text");
            builder.AddAttribute(42, "b-eic53hg64t");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "b-eic53hg64t");
            builder.OpenComponent<Translate>(45);
            builder.AddComponentParameter(46, "Uid", 213);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(47, "\n    ");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "service-page-right-section");
            builder.AddAttribute(50, "b-eic53hg64t");
            // The keyboard and the input get the same InputMediator, and that is the only link
            // between them on this page.
            builder.OpenComponent<NumberKeyboard>(51);
            builder.AddComponentParameter(52, "InputMediator", InputMediator);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The buttons are rendered left to right in this order: back, home, offer, next.
        /// </summary>
        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(3);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n    ");
            builder.OpenComponent<HomeButton>(6);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n    ");
            builder.OpenComponent<OfferButton>(8);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n    ");
            builder.OpenComponent<NextButton>(10);
            // Read at render time, so Next is updated only when InputComplete changes and the page
            // re-renders.
            builder.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because it reads no page state. Translate is given a fixed Uid plus a default
        /// text.
        /// </summary>
        private static void BuildHeaderText(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Translate>(17);
            builder.AddComponentParameter(18, "Uid", 2384);
            builder.AddComponentParameter(19, "DefaultValue", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
            builder.CloseComponent();
        }
    }
}
