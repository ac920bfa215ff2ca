/*
 * Routes a kiosk client through phone-number verification after each server validation reply,
 * using flags stored on ClienveldeNix to pick the next confirmation page or popup.
 * ValidationComplete and ValidationFailed first record the request type, then check the flags in a
 * fixed priority order, and the first match decides the result. On initialisation the page reads
 * the attempt count, the next request type and the call-consent flag, which the choose-method
 * popup later uses. On timeout or a new client, payments that already hold cash are finalised
 * before the base handler can run.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.CallYourselfEnterCode;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.EnterLastDigitsOfCallingNumber;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.IvrCodeEnter;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.PhoneEnter;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.SmsConfirmAfterCall;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.PageRouter;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base
{
    public class ClientIdentificationPage : PageBase
    {
        [Inject] public IWindowCommands WindowCommands { get; set; }

        [Inject] public IPaymentMethodNavigationRouter PaymentMethodNavigationRouter { get; set; }

        [Inject] public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        [Inject] public IPaymentFinalizer PaymentFinalizer { get; set; }


        /// <summary>
        /// Starts at 0 and changes only when "call_number_of_attempts" parses as an int; unparsable
        /// text leaves the previous value.
        /// </summary>
        protected int? NumberOfAttempts { get; set; } = 0;

        protected string NextRequestType { get; set; }

        /// <summary>
        /// Calls OnNeedChanges only when the header flag actually flips, so a page that already
        /// uses the text header causes no extra change notification.
        /// </summary>
        protected override void OverrideComponentParams()
        {
            if (!ComponentParams.UseTextHeader)
            {
                ComponentParams.UseTextHeader = true;
                ComponentParams.OnNeedChanges();
            }
        }
        /// <summary>
        /// UpdateParams and InitAgreeWithCall run before the base initialisation, so the attempt
        /// count and IsAgreed are set before anything later reads them.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            UpdateParams();
            InitAgreeWithCall();

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// The checks run in priority order and the first match returns true: QR generation, a
        /// server request to choose a method, messenger code, voice-menu code, last digits, SMS,
        /// call-yourself, then the QR popup flag on the phone-entry page.
        /// </summary>
        public override async Task<bool> ValidationComplete(ValidationEventArgs args)
        {
            try
            {
                // Runs first so that the "try_send_telegram_code" global is set even when an
                // earlier branch returns.
                UpdateByValidateParams(args.ValidationParameters);

                if (args.ValidationParameters.RequestType == "generate_telegram_qr_code")
                {
                    UIManager.ShowTelegramQrPopup(30);
                    return true;
                }

                string poppedValue = null;
                // TryPopVariable consumes the flag, so the choose-method popup opens only once for
                // each server request.
                if (ClienveldeNix.TryPopVariable("need_open_choose_cns_method", out poppedValue))
                {
                    Logger.LogInformation("Відкриття вікна вибору метода підтвердження за запитом сервера.");

                    await ShowChooseMethodPopup();
                    return true;
                }

                if (ClienveldeNix.GetValueFor<string>("use_telegram_code_enter") == "1")
                {
                    // Clears the other four routing flags so that later replies do not send the
                    // client to a second confirmation page; the call-yourself flag is not cleared
                    // here.
                    UIManager.LoadMessengerSmsConfirmAfterCallPage(this is PhoneEnterPage);
                    ClienveldeNix.Remove("use_telegram_code_enter");
                    ClienveldeNix.Remove("use_ivr_code_enter");
                    ClienveldeNix.Remove("use_last_digits_of_сalling_number_enter");
                    ClienveldeNix.Remove("use_sms_for_payment_confirm");

                    return true;
                }

                // Each page check stops a page from reloading itself; for example, a voice-menu
                // flag seen on IvrCodeEnterPage falls through to the later checks.
                if (ClienveldeNix.GetValueFor<string>("use_ivr_code_enter") == "1" && this is not IvrCodeEnterPage)
                {
                    UIManager.LoadUseIvrCodeEnterPage(this is PhoneEnterPage);
                    return true;
                }

                // The last-digits and SMS pages are never opened from PhoneEnterPage.
                if (ClienveldeNix.GetValueFor<string>("use_last_digits_of_сalling_number_enter") == "1" && this is not EnterLastDigitsOfCallingNumberPage && this is not PhoneEnterPage)
                {
                    UIManager.LoadEnterLastDigitsOfCallingNumberPage(true);

                    return true;
                }

                if (ClienveldeNix.GetValueFor<string>("use_sms_for_payment_confirm") == "1" && this is not SmsConfirmAfterCallPage && this is not PhoneEnterPage)
                {
                    UIManager.LoadFinTelNumberSmsConfirmAfterCallPage(this is PhoneEnterPage);
                    return true;
                }

                if (ClienveldeNix.GetValueFor<string>("use_сall_yourself_method") == "1" && this is not CallYourselfEnterCodePage)
                {
                    // Removed before loading, so the call-yourself page is opened only once for
                    // each time the flag is set.
                    ClienveldeNix.Remove("use_сall_yourself_method");
                    UIManager.LoadCallYourselfEnterCodePage(this is PhoneEnterPage);

                    return true;
                }

                if (ClienveldeNix.GetValueFor<string>("use_telegram_popup_qr") == "1" && this is PhoneEnterPage)
                {
                    ClienveldeNix.Remove("use_telegram_popup_qr");
                    UIManager.ShowTelegramQrPopup(30);

                    return true;
                }

                // Returns false only for a failed "ValidateAccount" request; any other request
                // type returns true even when the internal check fails.
                if (!await ValidationCompleteInternal(args) && args.ValidationParameters.RequestType == "ValidateAccount")
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (args.ValidationParameters.RequestType != "generate_telegram_qr_code" && ClienveldeNix.HasVariable("telegram_qr_cns_confirm"))
                {
                    UIManager.ShowTelegramQrPopup(30);
                }
            }
        }

        /// <summary>
        /// Succeeds only when an account check reports "client_confirmed" as "1"; subclasses can
        /// override it to add their own cases.
        /// </summary>
        protected virtual async Task<bool> ValidationCompleteInternal(ValidationEventArgs args)
        {
            if (args.ValidationParameters.RequestType == "ValidateAccount"
                && ClienveldeNix.GetValueFor<string>("client_confirmed") == "1")
            {
                // Loads the next page from the last history entry outside this page's area, then
                // removes the verification areas from the history.
                await PaymentMethodNavigationRouter.LoadNextPageAsync(Router.GetLastPageHistoryWithSkipAreas(PageArea));
                Router.RemovePageHistoryAreas(Areas.VerificationsAreas);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the success path, this checks the QR flag first, so a pending QR confirmation
        /// overrides every other flag.
        /// </summary>
        public override async Task<bool> ValidationFailed(ValidationEventArgs args)
        {
            UpdateByValidateParams(args.ValidationParameters);

            if (ClienveldeNix.HasVariable("telegram_qr_cns_confirm"))
            {
                UIManager.ShowTelegramQrPopup(30);
                return true;
            }

            string poppedValue = null;
            if (ClienveldeNix.TryPopVariable("need_open_choose_cns_method", out poppedValue))
            {
                Logger.LogInformation("Відкриття вікна вибору метода підтвердження за запитом сервера.");

                await ShowChooseMethodPopup();
                return true;
            }

            // When a code or recall request fails, every routing flag is cleared so the next reply
            // starts with no page chosen; a failed account check keeps the flags.
            if (args.ValidationParameters.RequestType != "ValidateAccount")
            {
                ClienveldeNix.Remove("use_telegram_code_enter");
                ClienveldeNix.Remove("use_sms_for_payment_confirm");
                ClienveldeNix.Remove("use_ivr_code_enter");
                ClienveldeNix.Remove("use_last_digits_of_сalling_number_enter");
                ClienveldeNix.Remove("use_сall_yourself_method");
            }

            // A true result means the UI has already dealt with the error code, so the base
            // failure handling is skipped.
            if (UIManager.HandleValidationErrorCode())
            {
                return true;
            }

            return await base.ValidationFailed(args);
        }
        public override Task<bool> ValidationFinished(ValidationEventArgs args)
        {
            return base.ValidationFinished(args);
        }

        protected void UpdateParams()
        {
            if (ClienveldeNix.TryGetVariable("call_number_of_attempts", out string numberOfAttemptsStr) && int.TryParse(numberOfAttemptsStr, out int numberOfAttempts))
            {
                NumberOfAttempts = numberOfAttempts;
            }

            // An empty value keeps the current NextRequestType rather than replacing it with an
            // empty string.
            if (ClienveldeNix.TryGetVariable("next_request_type_to_gen_otp", out string nextRequestType) && !string.IsNullOrEmpty(nextRequestType))
            {
                NextRequestType = nextRequestType;
            }
        }

        protected Task ShowChooseMethodPopup(bool? isFirstSelect = null)
        {
            Logger.LogInformation("Відкриття вікна вибору метода підтвердження.");


            // isFirstSelect defaults to the opposite of IsAgreed. The last argument is true only
            // when the client has agreed and NumberOfAttempts is below 2; for example, "1" gives
            // true, and a null count compares false.
            UIManager.ShowChooseConfirmCnsMethodPopup(SendTelegramCode, CallMe, null, CallYourself, 30, isFirstSelect ?? !IsAgreed, NumberOfAttempts < 2 && IsAgreed);

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three popup callbacks share RecallInternal, so the server receives the same
        /// "confirm_ft_recall" request whichever method was chosen.
        /// </summary>
        protected Task SendTelegramCode()
        {
            return RecallInternal();
        }

        protected Task CallMe()
        {
            return RecallInternal();
        }

        protected Task CallYourself()
        {
            return RecallInternal();
        }

        protected virtual Task RecallInternal()
        {
            // The timer restarts before the request is sent, and the flag set below keeps the
            // validation screen open while the reply is pending.
            UIManager.StartTimer(Timeout);
            RequisitesValidator.BeginValidate(new ValidationParam("confirm_ft_recall")
            {
                DoNotCloseValidationScreen = true
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Virtual, so subclasses can change what a recall does; here it only reopens the
        /// choose-method popup.
        /// </summary>
        protected virtual Task Recall()
        {
            return ShowChooseMethodPopup();
        }

        private void UpdateByValidateParams(ValidationParam parameters)
        {
            if (parameters.RequestType == "try_send_telegram_code")
            {
                GlobalVariables.SetValue("try_send_telegram_code", "1");
            }
        }

        /// <summary>
        /// Returning false after finalising skips the base timeout handling, because the finaliser
        /// has already loaded the final page.
        /// </summary>
        public override async Task<bool> OnTimeoutAsync()
        {
            if (await TryClosePaymets("Закриття платежів при виході із сторінки ідентифікації по ТАЙМАУТУ. Force: true."))
            {
                return false;
            }

            return await base.OnTimeoutAsync();
        }

        public override async Task<bool> OnNewClientAsync()
        {
            if (await TryClosePaymets("Закриття платежів при виході із сторінки ідентифікації по кліку 'НОВИЙ КЛІЄНТ'. Force: true."))
            {
                return false;
            }
            return await base.OnNewClientAsync();
        }

        protected async Task<bool> TryClosePaymets(string logMessage)
        {
            // Payments close when cash has been paid and at least one payment has a nonzero id, or
            // when payment is paused. For example, PaidCash 50 with only PaymentId 0 and no pause
            // returns false, and the base handler runs.
            if ((ClienveldeNixsContext.PaidCash > 0 && ClienveldeNixsContext.ClienveldeNixs.Any(x => x.PaymentId != 0)) || ClienveldeNixsContext.IsPaymentPaused)
            {
                Logger.LogWarning(logMessage);

                await PaymentFinalizer.CompleteReceiveAndLoadFinalPageSafeAsync(true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// When the flag is absent it is stored as "1" and IsAgreed is left unchanged on that pass;
        /// when present, only the exact value "1" counts as agreement.
        /// </summary>
        private void InitAgreeWithCall()
        {
            if (!ClienveldeNix.TryGetVariable("agree_with_call", out string agreeParam))
            {
                ClienveldeNix.UpdateUserInput("agree_with_call", "1");
                return;
            }

            IsAgreed = agreeParam == "1";
        }
    }
}
