/*
 * Collects the customer's phone number for a refund, and on Next stores it in RefundContext and
 * checks whether a one-time code may be generated. If not, it shows a message box and sends
 * nothing. Otherwise it sends a RefundPaymentsRequest made from PayId and the trimmed number, logs
 * the server's ConfirmMethod and opens the SMS-code popup with it. The phone input and the
 * on-screen number keyboard share one InputMediator. The input reports completeness back into
 * InputComplete, which gates the Next button. The input mask and the allowed codes come from kiosk
 * properties, and OnLoadedAsync prefills the field from RefundContext, so it needs the input
 * reference captured by a render.
 */
using MediatR;

using Microsoft.AspNetCore.Components;

using Garvifen.BusinessObjects.RefundPaymentData;

using global::Utilities.ExtensionHelpers;

using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.Base;

using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;

using Galdelin.Kiosk.Integration.Api;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.PhoneEnter
{
    /// <summary>
    /// Adds nothing to BasePopupModel; it supplies the model type argument for BaseRefundPopup.
    /// </summary>
    public class PhoneEnterModel : BasePopupModel
    {

    }

    /// <summary>
    /// RefundContext, RefundPaymentClient, UIManager, Logger and OnClose are used here but come
    /// from the base popup.
    /// </summary>
    public class PhoneEnterPopup : BaseRefundPopup<PhoneEnterModel>
    {
        #region Protected Fields

        /// <summary>
        /// Assigned by the component reference capture during rendering and null until the popup
        /// has rendered once. OnLoadedAsync and OnNext both dereference it.
        /// </summary>
        protected PhoneInput _input;

        #endregion

        #region Private Fields

        private bool _nextButtonDisabled;

        #endregion

        #region Properties

        /// <summary>
        /// The same mediator instance is handed to both PhoneInput and NumberKeyboard, which is how
        /// key presses reach the field.
        /// </summary>
        [Inject]
        public IInputMediator InputMediator { get; set; }

        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; }

        [Inject]
        protected IMediator Mediator { get; set; }

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Inject]
        private IPaymentsApiClient PaymentsApiClient { get; set; }

        /// <summary>
        /// Source of both the phone mask and the list of allowed codes read below.
        /// </summary>
        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        /// <summary>
        /// Two-way bound to PhoneInput's IsComplete, so it changes whenever the input raises
        /// IsCompleteChanged, and the popup then re-renders.
        /// </summary>
        public bool InputComplete { get; set; }

        /// <summary>
        /// Next stays disabled until the input reports a complete number. It is also disabled while
        /// _nextButtonDisabled is true, whatever the input state.
        /// </summary>
        protected bool IsNextButtonDisabled
            => !InputComplete || _nextButtonDisabled;

        #region references

        /// <summary>
        /// Read from the property provider on every access, and so on every render. The render
        /// passes it through GetValueOrDefault with the fallback pattern "+38 (000) 000 00 00".
        /// </summary>
        public string PhoneNumberVeificationMask
        {
            get
            {
                return KioskPropertyProvider.GetString(KioskPropertyKeys.PhoneNumberVeificationMask);
            }
        }

        private static string _phoneNumberVeificationMask;

        /// <summary>
        /// Loaded lazily into a static field. The first access from any popup instance reads the
        /// property and converts it with GetList('|'), and every later instance in the process
        /// reuses that result without reading the property again.
        /// </summary>
        public IEnumerable<string> PhoneNumberVeificationCodes
        {
            get
            {
                if (_phoneNumberVeificationCodes != null)
                {
                    return _phoneNumberVeificationCodes;
                }

                _phoneNumberVeificationCodes = KioskPropertyProvider.GetString(KioskPropertyKeys.PhoneNumberVeificationCodes).GetList(new[] { '|' });
                return _phoneNumberVeificationCodes;
            }
        }

        private static IEnumerable<string> _phoneNumberVeificationCodes;

        #endregion //references

        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// Puts the number already stored in RefundContext back into the field before the base load
        /// logic runs. Returning to this popup therefore shows the last entered number.
        /// </summary>
        protected override async Task OnLoadedAsync()
        {
            await _input.SetContent(RefundContext.PhoneNumber);

            await base.OnLoadedAsync();
        }

        /// <summary>
        /// Copies the raw field text into RefundContext before sending. The request builder and any
        /// later reopening of the popup both read the number from there, not from the input.
        /// </summary>
        private Task OnNext()
        {
            RefundContext.PhoneNumber = _input.Text;

            return SendRefundPaymentRequestAsync();
        }

        /// <summary>
        /// Runs the one-time-code check first, and only then calls the server through the base
        /// class's SendRefundRequestAsync.
        /// </summary>
        protected async Task SendRefundPaymentRequestAsync()
        {
            // When RefundContext refuses to generate an OTP, the user sees message 2962 and the
            // method returns. No request is sent and no SMS popup opens.
            if (!RefundContext.CanGenerateOtp())
            {
                // The message box's OK callback only closes the dialog window with true.
                UIManager.ShowInfoMessageBoxWithTryTranslate(2962.ToString(), 15, okAction: async () =>
                {
                    UIManager.CloseDialogWindow(true);
                });

                return;
            }

            // The first delegate performs the refund call with a freshly built request. The second
            // receives the server's result, which supplies the ConfirmMethod passed on below.
            await this.SendRefundRequestAsync(() => RefundPaymentClient.RefundPaymentAsync(GetRefundPaymentsRequest()), result =>
            {
                // Logs in Ukrainian that the server allowed the payment with this PayId to be
                // withdrawn, along with the confirmation method.
                Logger.LogInformation($"Сервер дозволив відкликати платіж #{RefundContext.PayId}, Метод підтвердження: {result.ConfirmMethod}.");

                // Opens the SMS-code entry popup with the server-chosen ConfirmMethod and the
                // value 60.
                UIManager.ShowRefundSmsCodeEnterPopup(result.ConfirmMethod, 60);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Built at call time from RefundContext, so it carries the number just stored by OnNext.
        /// Only the request copy passes through ValueFormatter.Trim; RefundContext keeps the text
        /// exactly as typed.
        /// </summary>
        private RefundPaymentsRequest GetRefundPaymentsRequest()
            => new RefundPaymentsRequest
            {
                PayId = RefundContext.PayId,
                PhoneNumber = global::Utilities.ValueFormatter.Trim(RefundContext.PhoneNumber)
            };

        #endregion //Public Methods

        /// <summary>
        /// Wraps the popup in a cascading ComponentParams value and a PopupServicePageLayout.
        /// OnClose serves both as the layout's close action and as the Back button. Next reads
        /// IsNextButtonDisabled at render time. PhoneInput gets the mask, allowed codes and '0' as
        /// its pattern token, and binds IsComplete to InputComplete. The reference capture assigns
        /// _input, and NumberKeyboard shares the same InputMediator.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) { __builder.OpenComponent<CascadingValue<global::Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters.ComponentParams>>(0); __builder.AddComponentParameter(1, "Value", ComponentParams); __builder.AddComponentParameter(2, "Name", "ComponentParams"); __builder.AddComponentParameter(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => { __builder2.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.PopupServicePageLayout>(4); __builder2.AddComponentParameter(5, "OnCloseAction", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (OnClose))); __builder2.AddAttribute(6, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => { __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(7); __builder3.AddComponentParameter(8, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.PopupServicePageLayout.FooterButtonsSection)); __builder3.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => { __builder4.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Buttons.BackButton>(10); __builder4.AddComponentParameter(11, "OnClickAction", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (OnClose))); __builder4.CloseComponent(); __builder4.AddMarkupContent(12, "\n                "); __builder4.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Buttons.NextButton>(13); __builder4.AddComponentParameter(14, "Disabled", IsNextButtonDisabled); __builder4.AddComponentParameter(15, "OnClickAction", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, (OnNext))); __builder4.CloseComponent(); })); __builder3.CloseComponent(); __builder3.AddMarkupContent(16, "\n\n            "); __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(17); __builder3.AddComponentParameter(18, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers.PopupServiceHeader.HeaderServiceIconSection)); __builder3.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => { __builder4.AddMarkupContent(20, "<div class=\"refund-white-icon-image\" b-7heyfu3ov1></div>"); })); __builder3.CloseComponent(); __builder3.AddMarkupContent(21, "\n\n            "); __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(22); __builder3.AddComponentParameter(23, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers.PopupServiceHeader.HeaderTextBlockSection)); __builder3.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => { __builder4.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(25); __builder4.AddComponentParameter(26, "Uid", 2954); __builder4.AddComponentParameter(27, "DefaultValue", "ВІДКЛИКАТИ ПЛАТІЖНУ ОПЕРАЦІЮ"); __builder4.CloseComponent(); })); __builder3.CloseComponent(); __builder3.AddMarkupContent(28, "\n\n            "); __builder3.OpenElement(29, "div"); __builder3.AddAttribute(30, "class", "content-block"); __builder3.AddAttribute(31, "b-7heyfu3ov1"); __builder3.OpenElement(32, "div"); __builder3.AddAttribute(33, "class", "input-label width-610"); __builder3.AddAttribute(34, "b-7heyfu3ov1"); __builder3.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(35); __builder3.AddComponentParameter(36, "Uid", 2955); __builder3.AddComponentParameter(37, "DefaultValue", "Введіть номер телефону:"); __builder3.CloseComponent(); __builder3.CloseElement(); __builder3.AddMarkupContent(38, "\n                    "); __builder3.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone.PhoneInput>(39); __builder3.AddComponentParameter(40, "InputMediator", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs.IInputMediator>(InputMediator)); __builder3.AddComponentParameter(41, "DisplayPattern", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(global::Galdelin.Kiosk.Utilities.ExtensionHelpers.ValueOrDefault.GetValueOrDefault<string>(PhoneNumberVeificationMask, "+38 (000) 000 00 00"))); __builder3.AddComponentParameter(42, "Codes", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.String>>(PhoneNumberVeificationCodes)); __builder3.AddComponentParameter(43, "CssClass", "width-610"); __builder3.AddComponentParameter(44, "ContainerClass", "width-610"); __builder3.AddComponentParameter(45, "PatternToken", new global::System.Nullable<char>('0')); __builder3.AddComponentParameter(46, "IsComplete", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(InputComplete)); __builder3.AddComponentParameter(47, "IsCompleteChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Boolean>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Boolean>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => InputComplete = __value, InputComplete)))); __builder3.AddComponentReferenceCapture(48, (__value) => { _input = (global::Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone.PhoneInput)__value; }); __builder3.CloseComponent(); __builder3.AddMarkupContent(49, "\n                    "); __builder3.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.NumberKeyboard>(50); __builder3.AddComponentParameter(51, "IsLightTheme", true); __builder3.AddComponentParameter(52, "InputMediator", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs.IInputMediator>(InputMediator)); __builder3.CloseComponent(); __builder3.CloseElement(); })); __builder2.CloseComponent(); })); __builder.CloseComponent(); }
    }
}
