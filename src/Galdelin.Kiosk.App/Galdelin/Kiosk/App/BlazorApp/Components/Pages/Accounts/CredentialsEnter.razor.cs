/*
 * Collects a personal account number through a masked input driven by an on-screen number keypad,
 * makes the customer accept the agreement, then stores billing data on the current payment and
 * moves on. The page renders inside ServicePageLayout. Its footer buttons and header text are sent
 * into that layout's sections, while the input, keypad, agreement panel and ad banner form the
 * page body. The input reports completeness through IsCompleteChanged and the agreement panel
 * reports consent through IsAgreedChanged. Together these two values decide whether Next is
 * enabled. Pressing Next reads the visible value from the captured input reference, builds
 * BillingData and hands over to the base OnNext.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Microsoft.Extensions.Localization;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Accounts
{
    /// <summary>
    /// The section ids used in BuildRenderTree belong to ServicePageLayout. If this layout changes,
    /// the SectionContent blocks must point at the new layout's ids, or the footer buttons and
    /// header text have no outlet and do not appear.
    /// </summary>
    [Layout(typeof(Layout.ServicePageLayout))]
    [Route("/Accounts/CredentialsEnter")]
    public class CredentialsEnter : Base.PageBase
    {
        /// <summary>
        /// Asks PageBase to show its pre-info message box for this page; what the box shows is
        /// decided in the base class.
        /// </summary>
        protected override bool ShowPreInfoMessageBox => true;
        
        /// <summary>
        /// The same mediator instance is passed to both RegexInput and NumberKeyboard in the render
        /// tree, and it is the only object the two components share on this page.
        /// </summary>
        [Inject] public IInputMediator      InputMediator { get; set; } = null!;
        [Inject] public IDBServices         DBServices    { get; set; } = null!;
        [Inject] public IButtonsRepository  ButtonsRepository { get; set; } = null!;
        [Inject] public IMapper             Mapper        { get; set; } = null!;

        /// <summary>
        /// Set by the component reference capture once RegexInput has rendered, so it is null
        /// before the first render; OnNext checks for that.
        /// </summary>
        protected RegexInput? Input { get; set; }
        /// <summary>
        /// Kept in step with the input's IsComplete through IsCompleteChanged. It starts false, so
        /// Next stays disabled until the input reports a complete value.
        /// </summary>
        public    bool        InputComplete { get; set; } = false;

        /// <summary>
        /// Both conditions must hold to enable Next. For example, agreed but incomplete gives !true
        /// || !false = true (disabled), while agreed and complete gives false (enabled). The value
        /// is read again each time the footer section renders.
        /// </summary>
        protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;
        
        /// <summary>
        /// Goes forward only when an account value is available. If there is none, the method
        /// returns without storing anything, and the click has no visible effect.
        /// </summary>
        public async Task OnNext()
        {
            // This pattern checks that the input reference has been captured and that its visible
            // value is non-null, and binds that value to account. An empty string still passes.
            if ((Input?.InputedVisibleValue) is not { } account)
                return;
            
            var countryId = InputParamData.Country.Id;
            
            // ServiceTag is null when the current payment has no service.
            var billingData = new BillingData
            {
                AccNumber    = account,
                ServiceTag   = Payment.Service?.ProcessTag,
                CountryId    = countryId
            };
            
            // The billing data is stored and Payment.Info is set before base.OnNext runs, so
            // whatever the base does next already sees the entered account.
            SetBillingData(billingData);
            Payment.Info = billingData.ToIInfo();
            
            await base.OnNext();
        }

        /// <summary>
        /// Sequence numbers must stay constant and unique within this method because Blazor's
        /// diffing matches frames by them. Changing them for existing frames makes the renderer
        /// rebuild those parts instead of updating them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            #region footer buttons

            // The footer buttons are not drawn here. SectionContent hands them to the
            // SectionOutlet that ServicePageLayout places inside ServiceFooter, so they render in
            // the layout's footer while keeping this page's state.
            __builder.OpenComponent<SectionContent>(0);
            __builder.AddComponentParameter(1, nameof(SectionContent.SectionId), Layout.ServicePageLayout.FooterButtonsSection);
            __builder.AddComponentParameter(2, nameof(SectionContent.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<BackButton>(3);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(4, "\n    ");
                __builder2.OpenComponent<HomeButton>(5);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(6, "\n    ");
                __builder2.OpenComponent<OfferButton>(7);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(8, "\n    ");
                __builder2.OpenComponent<NextButton>(9);
                // Recomputed on every render of this page, which keeps the button in step with
                // IsAgreed and InputComplete.
                __builder2.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
                // The callback is bound to this page, so a click runs OnNext in the page's
                // context.
                __builder2.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(12, "\n\n");

            #endregion footer buttons

            #region header text

            // This content goes to ServiceHeader's header text section instead of the page body.
            __builder.OpenComponent<SectionContent>(13);
            __builder.AddComponentParameter(14, nameof(SectionContent.SectionId), Layout.Headers.ServiceHeader.HeaderTextBlockSection);
            __builder.AddComponentParameter(15, nameof(SectionContent.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Translate>(16);
                __builder2.AddComponentParameter(17, "Uid", 2752);
                __builder2.AddComponentParameter(18, "DefaultValue", "НОМЕР ОСОБОВОГО РАХУНКУ");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(19, "\n\n\n");

            #endregion header text

            #region page content

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "service-page-content-wrapper max-heigth-690");
            __builder.AddAttribute(22, "b-7k68g6dyb6");

            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "service-page-left-section");
            __builder.AddAttribute(25, "b-7k68g6dyb6");

            // All five mask parameters come from InputParamData through ?., so they are all null
            // when InputParamData is null.
            __builder.OpenComponent<RegexInput>(26);
            __builder.AddComponentParameter(27, "FullMask", InputParamData?.FullMask);
            __builder.AddComponentParameter(28, "CompleteMask", InputParamData?.CompleteMask);
            __builder.AddComponentParameter(29, "ProcessMask", InputParamData?.ProcessMask);
            __builder.AddComponentParameter(30, "MaxChars", InputParamData?.MaxChars);
            __builder.AddComponentParameter(31, "DisplayPattern", InputParamData?.DisplayPattern);
            __builder.AddComponentParameter(32, "InputMediator", InputMediator);
            __builder.AddComponentParameter(33, "BindToProperty", "acc_number");
            __builder.AddComponentParameter(34, "EnableHorizontalAutoscroll", false);
            __builder.AddComponentParameter(35, "ContainerClass", "width-660 min-height-100");
            __builder.AddComponentParameter(36, "CssClass", "");
            __builder.AddComponentParameter(37, "IsComplete", InputComplete);
            // Completes the two-way binding of InputComplete. Because the callback is created for
            // this page, Blazor re-renders the page after the change, and that re-render
            // recomputes the Next button's Disabled value.
            __builder.AddComponentParameter(38, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => { InputComplete = value; }));
            // Stores the rendered RegexInput so OnNext can read its visible value directly.
            __builder.AddComponentReferenceCapture(39, reference => Input = (RegexInput)reference);
            __builder.CloseComponent();
            __builder.AddMarkupContent(40, "\n\n        ");

            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "service-page-left-section-under-input width-660");
            __builder.AddAttribute(43, "b-7k68g6dyb6");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "service-page-left-section-under-input-text");
            __builder.AddAttribute(46, "b-7k68g6dyb6");
            __builder.OpenElement(47, "p");
            __builder.AddAttribute(48, "b-7k68g6dyb6");
            __builder.OpenComponent<Translate>(49);
            __builder.AddComponentParameter(50, "Uid", 311);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\n            ");
            __builder.OpenComponent<AdBanner>(52);
            __builder.AddComponentParameter(53, "Place", AdPlace.ServicePageBottom);
            __builder.AddComponentParameter(54, "CssClass", "ad-banner-bottom");
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\n    ");

            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "service-page-right-section");
            __builder.AddAttribute(58, "b-7k68g6dyb6");
            // Receives the same InputMediator as the RegexInput above.
            __builder.OpenComponent<NumberKeyboard>(59);
            __builder.AddComponentParameter(60, "InputMediator", InputMediator);
            __builder.CloseComponent();
            __builder.AddMarkupContent(61, "\n        ");
            __builder.OpenComponent<AgreementSmall>(62);
            __builder.AddComponentParameter(63, "IsAgreed", IsAgreed);
            // Writes the consent into IsAgreed on the base page; the re-render that follows
            // re-evaluates IsNextButtonDisabled.
            __builder.AddComponentParameter(64, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => { IsAgreed = value; }));
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.CloseElement();

            #endregion page content
        }
    }
}
