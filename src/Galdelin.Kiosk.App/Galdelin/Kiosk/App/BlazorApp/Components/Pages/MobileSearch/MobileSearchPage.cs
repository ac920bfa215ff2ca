/*
 * Runs a kiosk page where the customer types a phone number and the page matches its operator code
 * to a top-up service. On initialization it loads the brief service list for the current button
 * and keeps the payment's service as the default. Operator codes from each activated service are
 * indexed once into a code-to-service-id map and handed to the phone input. When the input reports
 * a new code, a background task looks up the service, stores it on the payment and re-renders the
 * logo. The Next button stays disabled until the number is complete and the terms are accepted.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing.ClientServices;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MobileSearch
{
    [LayoutAttribute(typeof(ServicePageLayout))]
    [Route("/MobileSearch/MobileSearch")]
    public partial class MobileSearchPage : InputPage
    {
        /// <summary>
        /// Attached as a bare attribute to every element this page builds itself, so all of them
        /// carry the same scope marker.
        /// </summary>
        private const string ScopeAttribute = "b-4wbvah0wfh";
        private const string DefaultPhoneMask = "+38 (000) 000 00 00";

        private Service _defaultService;
        private Dictionary<string, int> servicesCodeDictionary;
        private Button currentButton;

        protected override bool ShowPreInfoMessageBox => true;

        [Inject] 
        public IDBServices DBServices { get; set; }
        [Inject]
        public IButtonsRepository ButtonsRepository { get; set; }

        [Inject]
        public IMapper Mapper { get; set; }

        protected override string InputName => "Phone";
        protected PhoneInput PhoneInput { get; set; }
        protected string ActiveCode { get; set; }

        protected Service SelectedService { get; set; }

        public IEnumerable<Service> Services { get; set; }
        /// <summary>
        /// Both conditions must hold to continue: for example, a complete number with IsAgreed
        /// false still leaves Next disabled.
        /// </summary>
        protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on first render because PhoneInput is assigned by the reference capture
            // during rendering, so it is not set before then.
            if (firstRender)
            {
                // Prefills the number from a "tel_number" value already stored on the payment.
                if (ClienveldeNix.TryGetVariable("tel_number", out string tel_number))
                {
                    await PhoneInput?.SetContent(tel_number);
                }
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnInitializedAsync()
        {
            if (CurrentButton != null)
            {
                // Only services under the current button are offered; with no button, Services
                // stays null and the code map ends up empty.
                var services = await DBServices.GetBriefServiceListAsync(CurrentButton.Id);
                Services = services;
            }
            // Captured before any operator code calls SetService, so it keeps the service the page
            // was opened with and serves as the fallback.
            _defaultService = ClienveldeNix.ServiceData;

            await base.OnInitializedAsync();
        }

        public Dictionary<string, int> ServicesCodeDictionary
        {
            get
            {
                // Built lazily on the first read once Services is loaded and never rebuilt. A read
                // made while Services is still null, such as the render Blazor makes while
                // OnInitializedAsync awaits the list, gets an empty map that is not kept.
                if (servicesCodeDictionary == null)
                {
                    if (Services == null)
                    {
                        return new Dictionary<string, int>();
                    }

                    servicesCodeDictionary = new Dictionary<string, int>();

                    // Inactive services contribute no codes.
                    foreach (var service in Services.Where(o => o.Activated))
                    {
                        var codes = ServiceDictionary.GetValue<string>(service.Id, "Phone", "Codes");
                        if (!string.IsNullOrEmpty(codes))
                        {
                            // Codes are pipe-separated and empty entries are dropped: "067||068"
                            // gives "067" and "068".
                            var parts = codes.Split('|', StringSplitOptions.RemoveEmptyEntries);
                            // When two services list the same code, the first in Services order
                            // keeps it: service 5 with "067|068" and service 9 with "068|050" give
                            // 067→5, 068→5, 050→9.
                            foreach (var code in parts.Where(code => !servicesCodeDictionary.ContainsKey(code)))
                            {
                                servicesCodeDictionary.Add(code, service.Id);
                            }
                        }
                    }
                }

                return servicesCodeDictionary;
            }
        }

        public IEnumerable<string> AvailableCodes
        {
            get
            {
                return ServicesCodeDictionary.Keys;
            }
        }
        public Button CurrentButton
        {
            get
            {
                // Cached once found, so the repository is queried at most until a button is
                // obtained.
                if (currentButton != null)
                {
                    return this.currentButton;
                }

                // Prefers the button attached to the service data and otherwise loads the parent
                // button by id, waiting synchronously for the result.
                if(ClienveldeNix.ServiceData.Button != null)
                {
                    currentButton = ClienveldeNix.ServiceData.Button;
                }
                else if(ClienveldeNix.ServiceData?.ParentButtonId != null)
                {
                    currentButton = ButtonsRepository.GetByIdAsync(ClienveldeNix.ServiceData?.ParentButtonId ?? 0, CancellationToken.None).Result;
                }

                return this.currentButton;
            }
        }


        /// <summary>
        /// Called by the phone input whenever the operator code changes; it returns at once while
        /// the lookup runs in the background.
        /// </summary>
        public Task OnOperatorCodeCanged(string activeCode)
        {
            ActiveCode = activeCode;
            FindConformingService();
            return Task.CompletedTask;
        }

        private void FindConformingService()
        {
            // Runs off the render thread, so the re-render at the end must go through
            // InvokeOnUiAsync rather than calling StateHasChanged directly.
            Task.Run(async () => {
                // An empty or unknown code falls back to the default service, which also undoes an
                // earlier match.
                if (!string.IsNullOrEmpty(ActiveCode) && ServicesCodeDictionary.ContainsKey(ActiveCode))
                {
                    SelectedService = await DBServices.GetByIdAsync(ServicesCodeDictionary[ActiveCode], Token);
                }
                else
                {
                    SelectedService = _defaultService;
                }

                if(SelectedService != null)
                {
                    // The chosen service is also written to the payment, so later steps continue
                    // with the matched operator.
                    ClienveldeNix.SetService(SelectedService);
                }

                await InvokeOnUiAsync(StateHasChanged);
            }); 
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These three SectionContent blocks place the logo, footer buttons and header text
            // into sections of the layout instead of into this page's markup.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServiceHeader.HeaderServiceLogoSection);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(RenderServiceLogo));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(6);
            builder.AddComponentParameter(7, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(8, "ChildContent", new RenderFragment(RenderFooterButtons));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(19);
            builder.AddComponentParameter(20, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(21, "ChildContent", new RenderFragment(RenderHeaderText));
            builder.CloseComponent();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(28, ScopeAttribute);

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "service-page-left-section");
            builder.AddAttribute(31, ScopeAttribute);

            // The phone input and NumberKeyboard below share the same InputMediator, which carries
            // keypad presses to the input.
            builder.OpenComponent<PhoneInputWithOperatorLogos>(32);
            // Receiving EventCallbacks with this page re-render it, so the Next button's state
            // updates as soon as completeness changes.
            builder.AddComponentParameter(33, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
            // DefaultPhoneMask is supplied as the fallback to GetValueOrDefault when
            // there is no InputParamData or it gives no mask.
            builder.AddComponentParameter(34, "DisplayPattern", (InputParamData?.Mask).GetValueOrDefault(DefaultPhoneMask));
            // Reading AvailableCodes here is what first builds the code map if nothing has read it
            // yet.
            builder.AddComponentParameter(35, "Codes", AvailableCodes);
            builder.AddComponentParameter(36, "InputMediator", InputMediator);
            builder.AddComponentParameter(37, "OperatorCodeChanged", EventCallback.Factory.Create<string>(this, OnOperatorCodeCanged));
            builder.AddComponentParameter(38, "CssClass", "");
            builder.AddComponentReferenceCapture(39, component => PhoneInput = (PhoneInputWithOperatorLogos)component);
            builder.CloseComponent();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "service-page-left-section-under-input width-660");
            builder.AddAttribute(43, ScopeAttribute);
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "service-page-left-section-under-input-text");
            builder.AddAttribute(46, ScopeAttribute);
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, ScopeAttribute);
            builder.OpenComponent<Translate>(49);
            builder.AddComponentParameter(50, "Uid", 1417);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "service-page-right-section");
            builder.AddAttribute(54, ScopeAttribute);

            builder.OpenComponent<NumberKeyboard>(55);
            builder.AddComponentParameter(56, "InputMediator", InputMediator);
            builder.CloseComponent();

            // IsAgreed is passed down and updated back through the callback, making this a two-way
            // binding.
            builder.OpenComponent<AgreementSmall>(58);
            builder.AddComponentParameter(59, "IsAgreed", IsAgreed);
            builder.AddComponentParameter(60, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderServiceLogo(RenderTreeBuilder builder)
        {
            // The sequence numbers here continue the page's numbering (3-4, 9-17, 22-24) and must
            // stay constant and unique so that diffing between renders keeps working.
            builder.OpenComponent<ServiceButton>(3);
            // SelectedService is mapped to the ClientService shape that ServiceButton takes; it is
            // re-evaluated on every render, so the logo follows the latest lookup.
            builder.AddComponentParameter(4, "ServiceData", Mapper.Map<ClientService>(SelectedService));
            builder.CloseComponent();
        }

        private void RenderFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(9);
            builder.CloseComponent();
            builder.OpenComponent<HomeButton>(11);
            builder.CloseComponent();
            builder.OpenComponent<OfferButton>(13);
            builder.CloseComponent();
            builder.OpenComponent<NextButton>(15);
            // Re-read on each render, so IsAgreed and InputComplete changes arriving through
            // callbacks enable the button.
            builder.AddComponentParameter(16, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(17, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because it reads no page state; it passes a fixed default text next to the
        /// translation id.
        /// </summary>
        private static void RenderHeaderText(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Translate>(22);
            builder.AddComponentParameter(23, "Uid", 2384);
            builder.AddComponentParameter(24, "DefaultValue", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
            builder.CloseComponent();
        }
    }
}
