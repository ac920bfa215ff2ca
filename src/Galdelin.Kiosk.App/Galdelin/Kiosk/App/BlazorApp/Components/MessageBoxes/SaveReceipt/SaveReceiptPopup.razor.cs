/*
 * Collects a phone number on a masked input driven by an on-screen number keypad, then attaches
 * the context's main payment to that number through the payments API. After the first render the
 * input is prefilled with the client's phone from the payments context. The input reports
 * completion back into InputComplete through a two-way callback. The Save button stays disabled
 * until the input is complete and while a submission is running. Submission runs on a background
 * task: on success it opens the receipt-saved popup, and on any failure it only logs. Either way
 * it then re-enables the button and re-renders through the UI dispatcher.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;
using StringHelper = Utilities.ExtensionHelpers.StringHelper;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt
{
    public class SaveReceiptPopup : PopupBase<SaveReceiptModel>
    {
        /// <summary>
        /// The render tree passes this same instance to both the phone input and the number
        /// keyboard, so the two components share one mediator.
        /// </summary>
        [Inject] public IInputMediator InputMediator { get; set; }
        [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; }
        [Inject] protected IMediator Mediator { get; set; }
        [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Inject]
        private IPaymentsApiClient PaymentsApiClient { get; set; }
        
        [Inject] public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        /// <summary>
        /// Set by the component reference capture when PhoneInput is built, so it is null until the
        /// first render has run. It is only read in OnAfterRenderAsync and OnNext, and both run
        /// after rendering.
        /// </summary>
        protected PhoneInput _input;
        /// <summary>
        /// Bound two-way to the input's IsComplete parameter. The IsCompleteChanged callback in the
        /// render tree assigns the input's value here.
        /// </summary>
        public bool InputComplete { get; set; } = false;

        /// <summary>
        /// Example: with InputComplete true and no request in flight, the result is false and the
        /// button is enabled. An incomplete number, or a pending OnNext, makes it true.
        /// </summary>
        protected bool IsNextButtonDisabled => !InputComplete || _nextButtonDisabled;

        /// <summary>
        /// OnNext sets this to true before the request starts. It is cleared after the background
        /// work ends, whether the call succeeded or threw.
        /// </summary>
        private bool _nextButtonDisabled = false;

        protected override async Task OnInitializedAsync()
        {
            // The header mode is written into ComponentParams, which the render tree cascades to
            // the layout under the name "ComponentParams".
            ComponentParams.UseSingleLineHeader = true;
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Only on the first render, because _input exists only after rendering and a later
            // prefill would overwrite what the client typed. The type pattern also skips the
            // prefill when ClientPhone is null.
            if (isFirstRender)
                if (ClienveldeNixsContext.ClientPhone is string _mainPhone)
                    await _input.SetContent(_mainPhone);

            base.OnAfterRender(isFirstRender);
        }

        /// <summary>
        /// Read from kiosk properties on every access. The render tree passes it through
        /// GetValueOrDefault with "+38 (000) 000 00 00" as the fallback, and PatternToken is set to
        /// '0', matching the zeros in that pattern.
        /// </summary>
        public string PhoneNumberVeificationMask =>
            KioskPropertyProvider.GetString(KioskPropertyKeys.phone_number_veification_mask);

        /// <summary>
        /// Static, so every instance of this popup shares one cache. The shown code never resets
        /// it, so the value read first is kept for the life of the process.
        /// </summary>
        private static IEnumerable<string> _phoneNumberVeificationCodes = null;
        public IEnumerable<string> PhoneNumberVeificationCodes
        {
            get
            {
                // Only a null field triggers a new read. Any non-null result, including an empty
                // sequence, stays cached.
                if (_phoneNumberVeificationCodes != null)
                    return _phoneNumberVeificationCodes;

                // The property is passed to StringHelper.GetList with '|' as the separator
                // character, and the result is kept in the static field.
                _phoneNumberVeificationCodes =
                    StringHelper.GetList(
                        KioskPropertyProvider.GetString(KioskPropertyKeys.phone_number_veification_codes), new[] { '|' });

                return _phoneNumberVeificationCodes;
            }
        }

        /// <summary>
        /// Both the layout's close action and the Back button are bound to this method, so both
        /// close the dialog the same way, passing true.
        /// </summary>
        protected Task OnClose()
        {
            UIManager.CloseDialogWindow(true);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns as soon as the background task is started, so the tap handler never waits for
        /// the network call.
        /// </summary>
        private async Task OnNext()
        {
            _nextButtonDisabled = true;
            // Re-renders right away so the button is off before the request begins. A second tap
            // in the meantime cannot send the client twice.
            StateHasChanged();

            // The task is discarded, so nothing observes its exceptions. Every failure has to be
            // handled inside the lambda, which the try block does.
            _ = Task.Run(async () =>
            {
                try
                {
                    // The content is taken from the input reference and passed through
                    // StringHelper.CanonizePhone before it is sent.
                    var phone = StringHelper.CanonizePhone(_input.Content);
                    // MainPayId is read from the context at send time, not when the popup opened.
                    await PaymentsApiClient.AddClientToPaymentByPhoneAsync(new ClientByPhoneDto()
                    {
                        Phone = phone,
                        PayId = ClienveldeNixsContext.MainPayId
                    });

                    // Reached only when the API call returns without throwing. The argument 45 is
                    // passed as given.
                    UIManager.ShowReceiptSavedPopup(45);
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown. No message is shown, and the
                    // button is re-enabled below so the client can try again.
                    Logger.Error(e);
                }

                // Runs after both branches, because the catch swallows the exception.
                _nextButtonDisabled = false;
                // This code runs on a thread-pool thread, so the re-render goes through
                // InvokeOnUiAsync instead of calling StateHasChanged directly. Blazor requires
                // rendering to happen on the component's dispatcher.
                await InvokeOnUiAsync(StateHasChanged);
            });
        }

        /// <summary>
        /// Cascades ComponentParams to PopupServicePageLayout and fills its sections: footer
        /// buttons, header icon, header text, then the phone input with its keypad as the body.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters.ComponentParams>>(0);
            __builder.AddComponentParameter(1, "Value", ComponentParams);
            __builder.AddComponentParameter(2, "Name", "ComponentParams");
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.PopupServicePageLayout>(4);
                __builder2.AddComponentParameter(5, "OnCloseAction", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.OnClose)));
                __builder2.AddAttribute(6, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(7);
                    __builder3.AddComponentParameter(8, "SectionId", Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.PopupServicePageLayout.FooterButtonsSection);
                    __builder3.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.BackButton>(10);
                        __builder4.AddComponentParameter(11, "OnClickAction", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.OnClose)));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(12, "\n                ");
                        __builder4.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.NextButton>(13);
                        // Recomputed on every render, so each StateHasChanged refreshes the button
                        // from InputComplete and _nextButtonDisabled.
                        __builder4.AddComponentParameter(14, "Disabled", IsNextButtonDisabled);
                        __builder4.AddComponentParameter(15, "CssClass", "width-470");
                        __builder4.AddComponentParameter(16, "OnClickAction", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.OnNext)));
                        __builder4.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(18);
                            __builder5.AddComponentParameter(19, "Uid", 2495);
                            __builder5.AddComponentParameter(20, "DefaultValue", "Зберегти");
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\n\n            ");
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(22);
                    __builder3.AddComponentParameter(23, "SectionId", Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers.PopupServiceHeader.HeaderServiceIconSection);
                    __builder3.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(25, "<div class=\"registr-white-image\" b-i18h2pvyss></div>");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(26, "\n\n            ");
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(27);
                    __builder3.AddComponentParameter(28, "SectionId", Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers.PopupServiceHeader.HeaderTextBlockSection);
                    __builder3.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(30);
                        __builder4.AddComponentParameter(31, "Uid", 2391);
                        __builder4.AddComponentParameter(32, "DefaultValue", "ЗБЕРЕГТИ ЧЕК");
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(33, "\n\n            ");
                    __builder3.OpenElement(34, "div");
                    __builder3.AddAttribute(35, "class", "content-block");
                    __builder3.AddAttribute(36, "b-i18h2pvyss");
                    __builder3.OpenElement(37, "div");
                    __builder3.AddAttribute(38, "class", "input-label");
                    __builder3.AddAttribute(39, "b-i18h2pvyss");
                    __builder3.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(40);
                    __builder3.AddComponentParameter(41, "Uid", 1);
                    __builder3.AddComponentParameter(42, "DefaultValue", "Введіть номер телефону:");
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(43, "\n                ");
                    __builder3.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone.PhoneInput>(44);
                    __builder3.AddComponentParameter(45, "InputMediator", InputMediator);
                    // An empty or missing mask property falls back to this pattern.
                    __builder3.AddComponentParameter(46, "DisplayPattern", Galdelin.Kiosk.Utilities.ExtensionHelpers.ValueOrDefault.GetValueOrDefault<string>(PhoneNumberVeificationMask, "+38 (000) 000 00 00"));
                    __builder3.AddComponentParameter(47, "Codes", PhoneNumberVeificationCodes);
                    __builder3.AddComponentParameter(48, "PatternToken", new char?('0'));
                    __builder3.AddComponentParameter(49, "IsComplete", InputComplete);
                    // The callback writes each new completion value into InputComplete, which
                    // makes this a two-way binding of IsComplete.
                    __builder3.AddComponentParameter(50, "IsCompleteChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>(this, new System.Action<bool>(__value => InputComplete = __value), InputComplete)));
                    __builder3.AddComponentReferenceCapture(51, (__value) =>
                    {
                        _input = (Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone.PhoneInput)__value;
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(52, "\n                ");
                    // The keyboard gets the same InputMediator as the phone input above.
                    __builder3.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.NumberKeyboard>(53);
                    __builder3.AddComponentParameter(54, "IsLightTheme", true);
                    __builder3.AddComponentParameter(55, "InputMediator", InputMediator);
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
