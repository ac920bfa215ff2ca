/*
 * Decides which screen a kiosk payment must show before it can go on, and loads that screen
 * instead of calling the caller's continuation. CheckIfNeedConfirmClientAsync chains three checks:
 * client confirmation, then full name, then recipient full name. It stops at the first check that
 * loads a page. The amount, account, phone and IBAN checks follow the same pattern: load a page
 * and return, or run the callback. Most decisions read string flags in the Variables of all
 * payments in the client payments context, or of its current item, plus service dictionary
 * settings.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Interfaces;
using Interfaces.UI;
using MediatR;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Validation;

namespace Galdelin.Kiosk.App.PageRouter.PreValidaotors
{
    public class PageRouterPreValidator : IPageRouterPreValidator
    {
        protected IRouterContext Router { get; init; }
        protected IUIManager UIManager { get; init; }
        protected IClienveldeNixsContext ClienveldeNixsContext { get; init; }
        protected IMediator Mediator { get; init; }
        protected IServiceDictionary ServiceDictionary { get; init; }
        protected IPaymentsReceiver PaymentsReceiver { get; init; }
        protected IRequisitesValidator RequisitesValidator { get; init; }
        protected IKioskPropertyProvider KioskPropertyProvider { get; init; }

        /// <summary>
        /// Reads CurrentItem on every access, so it follows whichever payment the context holds now
        /// rather than the one that was current at construction.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        /// <summary>
        /// Read from the kiosk properties on each access, with false passed as the fallback value.
        /// </summary>
        public bool AllowClientConfirmationViaNfc => KioskPropertyProvider.GetBool(KioskPropertyKeys.AllowClientConfirmationViaNfс, false);


        public PageRouterPreValidator(IRequisitesValidator requisitesValidator, 
            IClienveldeNixsContext clienveldeNixsContext, 
            IServiceDictionary serviceDictionary, 
            IRouterContext router, 
            IUIManager uIManager, 
            IMediator mediator,
            IPaymentsReceiver paymentsReceiver,
            IKioskPropertyProvider kioskPropertyProvider)
        {
            RequisitesValidator = requisitesValidator;
            ClienveldeNixsContext = clienveldeNixsContext;
            ServiceDictionary = serviceDictionary;
            Router = router;
            UIManager = uIManager;
            Mediator = mediator;
            PaymentsReceiver = paymentsReceiver;
            KioskPropertyProvider = kioskPropertyProvider;
        }

        public async Task CheckIfNeedConfirmClientAsync(Func<Task> isVerified, Func<Task> needVerification = null, CancellationToken token = default)
        {
            // Redirects only when three things hold: no change-service validation is running, at
            // least one payment has need_confirm_client of "1" without
            // UseMaxWithoutClientConfirmation, and no payment has client_confirmed of "1". One
            // confirmed payment clears the need for all of them.
            if (!ClienveldeNixsContext.IsValidationForChangeService &&
                ClienveldeNixsContext.ClienveldeNixs.Any(x => x.Variables.GetValueFor<string>("need_confirm_client") == "1" && !x.UseMaxWithoutClientConfirmation) &&
                ClienveldeNixsContext.ClienveldeNixs.All(x => x.Variables.GetValueFor<string>("client_confirmed") != "1"))
            {
                // needVerification runs before the page loads, and isVerified is never called on
                // this path.
                await needVerification.InvokeNullable();
                await LoadFinTelVerificationPageInternal();
                return;
            }

            // Falls through to the full-name checks, which may redirect in turn; isVerified runs
            // only when no check loads a page.
            bool wasRedirect = await CheckIfNeedConfirmFullName(needVerification);
            if (wasRedirect)
            {
                return;
            }

            await isVerified.InvokeNullable();
        }

        private async Task LoadFinTelVerificationPageInternal(bool pushCurrentToHistory = true, bool usePush = true)
        {
            // Takes the first payment that carries the push identification variable, or null when
            // none does.
            var clienveldeNix = ClienveldeNixsContext.ClienveldeNixs.FirstOrDefault(x => x.Variables.HasVariable("use_push_client_identification"));
            // Push is tried only when usePush is true and the variable has a non-null value, and
            // every branch also needs nfc_used. Any case that fails breaks out of the switch and
            // ends on the phone-entry page below.
            if (usePush && clienveldeNix.HasNotNullVariable("use_push_client_identification"))
            {
                switch (clienveldeNix.GetValueFor<string>("use_push_client_identification"))
                {
                    case "monobank":
                        if (clienveldeNix.HasNotNullVariable("nfc_used"))
                        {
                            LoadMonoPushIdentificationPage(pushCurrentToHistory);
                            return;
                        }
                        break;
                    case "telriren":
                        if (clienveldeNix != null && clienveldeNix.HasNotNullVariable("nfc_used"))
                        {
                            LoadTelriRenPushIdentificationPage(pushCurrentToHistory);
                            return;
                        }
                        break;
                    case "vostokbank":
                        if (clienveldeNix != null && clienveldeNix.HasNotNullVariable("nfc_used"))
                        {
                            LoadBankVostokPushIdentificationPage(pushCurrentToHistory);
                            return;
                        }
                        break;
                    // Any other value names the bank directly and shares one generic push page.
                    default:
                        if (clienveldeNix != null && clienveldeNix.HasNotNullVariable("nfc_used"))
                        {
                            string bankPushRequest = clienveldeNix.GetValueFor<string>("use_push_client_identification");
                            LoadBankPushIdentificationPage(bankPushRequest, pushCurrentToHistory);
                            return;
                        }
                        break;
                }
            }

            LoadFinTelNumberEnterPage(pushCurrentToHistory);
        }

        private void LoadFinTelNumberEnterPage(bool pushCurrentToHistory)
        {
            UIManager.LoadPage("PhoneNumberVerification/PhoneEnter", false, pushCurrentToHistory);
        }

        private void LoadMonoPushIdentificationPage(bool pushCurrentToHistory = true)
        {
            // The first callback loads the push page once the verification request succeeds. The
            // failure callback reruns the routing with usePush false, which skips the switch and
            // always ends on phone entry, so it cannot loop. The failure path uses the default
            // pushCurrentToHistory of true, not the caller's value.
            RequisitesValidator.PhoneNumberVerificationRequest(async result => 
            {
                UIManager.LoadPage("PhoneNumberVerification/MonoPushIdentification/MonoPushIdentification", false, pushCurrentToHistory);
            }, async x =>
            {
                await LoadFinTelVerificationPageInternal(usePush: false);
            },
            new ValidationParam("send_monobank_push") { DoNotCloseValidationScreen = true});
        }

        private void LoadTelriRenPushIdentificationPage(bool pushCurrentToHistory = true)
        {
            RequisitesValidator.PhoneNumberVerificationRequest(async result => 
            {
                UIManager.LoadPage("PhoneNumberVerification/TelriRenPushIdentification/TelriRenPushIdentification", false, pushCurrentToHistory);
            }, async x =>
            {
                await LoadFinTelVerificationPageInternal(usePush: false);
            },
            new ValidationParam("send_telriren_push") { DoNotCloseValidationScreen = true});
        }

        private void LoadBankVostokPushIdentificationPage(bool pushCurrentToHistory = true)
        {
            RequisitesValidator.PhoneNumberVerificationRequest(async result => 
            {
                UIManager.LoadPage("PhoneNumberVerification/BankVostokPushIdentification/BankVostokPushIdentification", false, pushCurrentToHistory);
            }, async x =>
            {
                await LoadFinTelVerificationPageInternal(usePush: false);
            },
            new ValidationParam("send_vostokbank_push") { DoNotCloseValidationScreen = true});
        }

        /// <summary>
        /// The validation parameter is built from the bank value, so a value of xyz sends
        /// send_xyz_push.
        /// </summary>
        private void LoadBankPushIdentificationPage(string bank, bool pushCurrentToHistory = true)
        {
            RequisitesValidator.PhoneNumberVerificationRequest(async result => 
            {
                UIManager.LoadPage("PhoneNumberVerification/BankPushIdentification/BankPushIdentification", false, pushCurrentToHistory);
            }, async x =>
            {
                await LoadFinTelVerificationPageInternal(usePush: false);
            },
            new ValidationParam("send_" + bank  + "_push") { DoNotCloseValidationScreen = true});
        }

        /// <summary>
        /// Also skipped when the current payment's IsChewed is true; null counts as false. Unlike
        /// the recipient check, a need_confirm_full_name of anything other than "0" on any payment
        /// triggers the page, as long as no payment has its confirmed flag at "1".
        /// </summary>
        public async Task<bool> CheckIfNeedConfirmFullName(Func<Task> needConfirmFullName = null)
        {
            // confirm full name only for this payment and when is not validation for change service 
            if (!ClienveldeNixsContext.IsValidationForChangeService
                && !ClienveldeNix.ServiceData.IsChewed.GetValueOrDefault()
                && ClienveldeNixsContext.ClienveldeNixs.Any(x => x.Variables.GetValueFor<string>("need_confirm_full_name") != "0")
                && ClienveldeNixsContext.ClienveldeNixs.All(x => x.Variables.GetValueFor<string>("full_name_comfirmed") != "1"))
            {
                // The callback is invoked before the page loads, and the FullNameConfirm area name
                // passed afterwards matches the folder of both name pages.
                await needConfirmFullName.InvokeNullable();
                LoadFullNameConfirmPage();
                Router.RemovePageHistoryAreas("FullNameConfirm");
                return true;
            }

            // Reached only when the full-name page is not loaded, so a payment that needs both
            // pages sees them in two separate calls.
            return await CheckIfNeedConfirmRecipientFullName(needConfirmFullName);
        }

        /// <summary>
        /// Triggers only when some payment has need_confirm_recipient_full_name of exactly "1".
        /// Returns false when nothing is loaded, which lets the caller continue.
        /// </summary>
        public async Task<bool> CheckIfNeedConfirmRecipientFullName(Func<Task> needConfirmRecipientFullName = null)
        {
            // confirm full name only for this payment and when is not validation for change service 
            if (!ClienveldeNixsContext.IsValidationForChangeService 
                && !ClienveldeNix.ServiceData.IsChewed.GetValueOrDefault()
                && ClienveldeNixsContext.ClienveldeNixs.Any(x => x.Variables.GetValueFor<string>("need_confirm_recipient_full_name") == "1")
                && ClienveldeNixsContext.ClienveldeNixs.All(x => x.Variables.GetValueFor<string>("recipient_full_name_comfirmed") != "1"))
            {
                await needConfirmRecipientFullName.InvokeNullable();
                LoadRecipientFullNameConfirmPage();
                Router.RemovePageHistoryAreas("FullNameConfirm");
                return true;
            }

            return false;
        }

        private void LoadFullNameConfirmPage()
        {
            UIManager.LoadPage("FullNameConfirm/EnterFullNamePage");
        }

        private void LoadRecipientFullNameConfirmPage()
        {
            UIManager.LoadPage("FullNameConfirm/EnterRecipientFullName");
        }

        public async Task CheckIfNeedEnterPayAmount(Func<Task> noNeedEnterPayAmont)
        {
            // The service setting alone is not enough: the page is skipped once the current
            // payment has a UserMoneyInput. For example, a setting of true with an input of 50
            // goes straight to the callback.
            bool needEnterAmount = ServiceDictionary.GetValue<bool>("NeedEnterAmount", false);
            bool isNeedEnter = needEnterAmount && !ClienveldeNix.UserMoneyInput.HasValue;
            if (isNeedEnter)
            {
                UIManager.LoadEnterAmountPage();
                return;
            }
            await noNeedEnterPayAmont.InvokeNullable();
        }

        public async Task CheckIfNeedAccountEnter(Func<Task> noNeedAccountEnter)
        {
            // Depends only on the service setting and not on any payment state, so while the
            // setting is true every call loads the account page.
            bool needAccountEnter = ServiceDictionary.GetValue<bool>("NeedAccountEnter", false);
            if (needAccountEnter)
            {
                UIManager.LoadMiddlewareAccountEnterPage();
                return;
            }
            await noNeedAccountEnter.InvokeNullable();
        }

        public async Task CheckIfNeedEnterPhoneNumber(Func<Task> noNeedEnterPhoneNumber)
        {
            bool needEnterPhoneNumber = ServiceDictionary.GetValue<bool>("NeedEnterPhoneNumber", false);
            bool requiredEnterPhoneNumber = ServiceDictionary.GetValue<bool>("RequiredEnterPhoneNumber", false);
            bool needPhoneConfirmation = ClienveldeNix.ServiceData.NeedPhoneConfirmation.GetValueOrDefault();

            // && binds tighter than ||, so this reads as (need and not confirmation) or required.
            // RequiredEnterPhoneNumber forces the page even when the service needs phone
            // confirmation. With need true, confirmation true and required false, the page is
            // skipped.
            if (needEnterPhoneNumber && !needPhoneConfirmation || requiredEnterPhoneNumber)
            {
                UIManager.LoadMiddlewarePhoneEnterPage();
                return;
            }

            // When no phone page is needed, the amount check runs next with the same continuation.
            await CheckIfNeedEnterPayAmount(noNeedEnterPhoneNumber);
        }

        /// <summary>
        /// Pauses the payment and awaits the receiver pause before the page loads. A call with no
        /// arguments binds to this overload rather than the one with all-optional parameters, and
        /// that other overload routes without pausing.
        /// </summary>
        public async Task LoadFinTelVerificationPage()
        {
            ClienveldeNixsContext.PausePayment();
            await PaymentsReceiver.PauseReceiveAsync();
            UIManager.LoadFinTelVerificationPage(false);
        }

        public async Task LoadFinTelVerificationPage(bool pushCurrentToHistory = true, bool usePush = true)
        {
            await LoadFinTelVerificationPageInternal(pushCurrentToHistory, usePush);
        }

        public async Task<bool> BeforeRouterNextAsync()
        {
            // True means an IBAN popup or page was shown for the current payment, so the caller's
            // next step should not run.
            bool ibanTransfersPageWasLoaded = await TryLoadIbanTranfersPage(ClienveldeNix);
            if (ibanTransfersPageWasLoaded)
            {
                return true;
            }

            return false;
        }

        public async Task<bool> TryLoadIbanTranfersPage(IClienveldeNix variable = null)
        {
            variable = variable ?? ClienveldeNix;

            // Popups take priority, then the IBAN entry page, then the tax-number page only when
            // no IBAN entry is flagged, so at most one screen opens per call. Both page flags are
            // checked by presence, not by value.
            var ibanTransfersPopupWasOpenned = await TryLoadIbanTranfersPopups(variable);
            if (ibanTransfersPopupWasOpenned)
            {
                return true;
            }

            if (variable.HasVariable("need_show_iban_enter_page"))
            {
                UIManager.LoadIbanTransfersIbanEnterPage();
                return true;
            }
            else if (variable.HasVariable("need_show_tax_num_enter_page"))
            {
                UIManager.LoadIbanTransfersEnterTaxNumberPage();
                return true;
            }

            return false;
        }

        public async Task<bool> TryLoadIbanTranfersPopups(IClienveldeNix variable = null)
        {
            variable = variable ?? ClienveldeNix;

            // Tried in a fixed order, and the first popup that reports it was shown ends the
            // search; all three receive the same value 30.
            if (UIManager.TryShowIbanInfoPopup(variable, 30))
            {
                return true;
            }

            if (UIManager.TryShowChooseLimitsPopup(variable, 30))
            {
                return true;
            }

            if (UIManager.TryShowIbanNotLinkedPopup(variable, 30))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike CheckIfNeedEnterPayAmount, this reads NeedEnterAmount from the payment's own
        /// variables, by presence, rather than from the service dictionary.
        /// </summary>
        public async Task<bool> TryLoadNeedEnterPayAmount(IClienveldeNix variable = null, Func<Task> noNeedEnterPayAmount = null)
        {
            variable = variable ?? ClienveldeNix;

            var needEnterAmount = variable.HasVariable("NeedEnterAmount");
            var isNeedEnter = needEnterAmount && !variable.UserMoneyInput.HasValue;

            if (isNeedEnter)
            {
                // Runs from the amount page. Removing the variable first means a later call finds
                // no flag and moves on; validation is then restarted.
                var needEnterAmountAction = new Func<Task>(async () =>
                {
                    variable.Remove("NeedEnterAmount");
                    RequisitesValidator.BeginValidate();
                });

                UIManager.LoadEnterAmountPage(null, needEnterAmountAction);
                return true;
            }

            // The callback runs only when no page was loaded, and the false result tells the
            // caller it may continue.
            await noNeedEnterPayAmount.InvokeNullable();
            return false;
        }
    }
}
