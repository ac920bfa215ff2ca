/*
 * Contract for the terminal's screen controller. It exposes the current page, its parameters and
 * the previous page name, and it loads pages, shows pop-ups and dialogs, and closes them. It
 * extends IPageNotification, so the same object receives validation and payment-receiver
 * notifications, and INotifyPropertyChanged, so views can bind to its state. Page loaders mostly
 * take a pushCurrentToHistory flag defaulting to true, and pop-ups take a timeout with optional
 * Func<Task> callbacks. Most methods return void and cannot be awaited; only the Task-returning
 * ones let callers wait for completion.
 */
using System.ComponentModel;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.UI;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using Garvifen.BusinessObjects.RefundPaymentData;

namespace Interfaces.UI
{
    public interface IUIManager : IPageNotification, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Page, PageParams and both page strings are nullable, so callers must check for null
        /// before using them.
        /// </summary>
        IPage? Page { get; }
        string? CurrentPageStr { get; }
        IPageParams? PageParams { get; }
        string? PreviousPageStr { get; }
        bool IsStartOrDefaultPage { get; }
        bool IsDefaultPage { get; }
        bool IsStartPage { get; }
        bool IsValidationWindowVisible { get; }
        bool IsClearState { get; }
        /// <summary>
        /// closeKeyboard defaults to true.
        /// </summary>
        void CloseDialogWindow(bool closeKeyboard = true);
        void LoadCallYourselfEnterCodePage(bool pushCurrentToHistory = true);
        void LoadDefaultPage();
        /// <summary>
        /// A call with no arguments binds to the parameterless NavigateBack declared further down,
        /// not to this overload, so code wanting this one must pass needCloseDialogWindow
        /// explicitly.
        /// </summary>
        void NavigateBack(bool needCloseDialogWindow = true);
        void ReturnFromService();
        Task LoadPaymentReceivePageAsync();
        void LoadEnterLastDigitsOfCallingNumberPage(bool pushCurrentToHistory = true);
        void LoadFinTelNumberSmsConfirmAfterCallPage(bool pushCurrentToHistory = true);
        void LoadFinTelVerificationPage(bool pushCurrentToHistory = true);
        void LoadFullNameConfirmPage(bool pushCurrentToHistory = true);
        void LoadMessengerSmsConfirmAfterCallPage(bool pushCurrentToHistory = true);
        /// <summary>
        /// General loader taking the page by url. forceLoad and replaceHistoryEntry are nullable,
        /// so null is a third state separate from false, and actionAfterLoad is an async callback.
        /// With this many optional parameters, pass them by name so positions cannot shift.
        /// </summary>
        void LoadPage(string url, bool reloadPage = false, bool pushCurrentToHistory = true, IPageParams? pageParams = null, bool needCloseDialogWindow = true, Func<Task>? actionAfterLoad = null, bool? forceLoad = null, bool? replaceHistoryEntry = null, string? historyEntryState = null, bool showWaitWindow = false);
        void LoadUseIvrCodeEnterPage(bool pushCurrentToHistory = true);
        /// <summary>
        /// Each choice is an optional Func&lt;Task&gt;; timeout defaults to 30 and useCallButton to
        /// true.
        /// </summary>
        void ShowChooseConfirmCnsMethodPopup(Func<Task>? sendCodeInTelegramAction = null, Func<Task>? callMeAction = null, Func<Task>? notSelectAction = null, Func<Task>? callYourselfAction = null, int timeout = 30, bool isFirtsSelect = false, bool useCallButton = true);
        /// <summary>
        /// cardNumber is required, while notSelectNewServiceCallback is an optional async callback.
        /// </summary>
        void ShowCreditСardNotSupportedPopup(string cardNumber, int timeout = 30, Func<Task>? notSelectNewServiceCallback = null);
        void ShowCashToCardWithCommissionWarn(Func<Task>? onPayWithCommission = null, int timeout = 30);
        /// <summary>
        /// The two ShowInfoMessageBox overloads order their optional flags differently. After
        /// timeout and isErrorMessage, the int version expects isOverlay but the string version
        /// expects returnToDefaultPage, so positional bool arguments mean different things; use
        /// named arguments.
        /// </summary>
        void ShowInfoMessageBox(int tagUid, int timeout = 10, bool isErrorMessage = false, bool isOverlay = false, Func<Task>? okAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, bool returnToDefaultPage = false);
        void ShowInfoMessageBox(string message, int timeout = 10, bool isErrorMessage = false, bool returnToDefaultPage = false, Func<Task>? okAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, bool isOverlay = false);
        /// <summary>
        /// Same parameter order as the string ShowInfoMessageBox overload, but timeout defaults to
        /// 30 instead of 10.
        /// </summary>
        void ShowInfoMessageBoxWithTryTranslate(string text, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, Func<Task>? okAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, bool isOverlay = false);
        void ShowNoCallIsReceivedPopup(int timeout = 30, Func<Task>? okAction = null);
        void ShowOtpRecallLimitPopup(int timeout = 30);
        void ShowOtpResendLimitPopup(int timeout = 30);
        void ShowStillWaitingForCallPopup(int timeout = 30, Func<Task>? onOk = null);
        void ShowTelegramQrPopup(int timeout = 30);
        void ShowValidationErrorBox(int timeout = 30);
        void ShowValidationErrorMessageBox(int timeout = 30);
        void ShowValidationFailedBox(int timeout = 30);
        void ShowValidationWindow();
        void ShowWaitWindow(int? uid = null);
        void ShowІncorrectСodePopup(int headerUid, int messsageUid, string? header = null, string? message = null, int timeout = 30);
        /// <summary>
        /// timeout is nullable and defaults to null, so StartTimer() passes no explicit value.
        /// </summary>
        void StartTimer(int? timeout = null);
        /// <summary>
        /// Unlike most loaders this one returns Task and can be awaited; onNext and onBack are
        /// optional async callbacks.
        /// </summary>
        Task LoadDateOfBirthEnterPage(Func<Task>? onNext = null, Func<Task>? onBack = null, bool pushCurrentToHistory = true);
        void ShowRequisitesBox(IClienveldeNix? clienveldeNix = null, int timeout = 30, bool isOverlay = false);
        void LoadFinalPaymentPage();
        void LoadFinalErrorPaymentPage();
        void ShowSendEmailReceiptPopup(long mainPayId, int timeout = 30);
        void ShowSaveReceiptPopup(long mainPayId, int? batchId = null, int timeout = 30);
        void ShowReceiptSavedPopup(int timeout = 30);
        void ShowPrintNotImpossiblePopup(int timeout = 30);
        /// <summary>
        /// The back, next and main-menu callbacks are optional. allowNullInput and reloadPage
        /// default to false, pushCurrentToHistory to true and clienveldeNix to null.
        /// </summary>
        void LoadEnterAmountPage(Func<Task>? backAction = null, Func<Task>? nextAction = null, Func<Task>? mainMenuAction = null, bool allowNullInput = false, bool pushCurrentToHistory = true, bool reloadPage = false, IClienveldeNix? clienveldeNix = null);
        void LoadOneServiceCashReceivePage(bool pushCurrentToHistory = true);
        void LoadMultipleServicesCashReceivePage(bool pushCurrentToHistory = true);
        /// <summary>
        /// payAmount is a nullable decimal; returnToDefault defaults to false.
        /// </summary>
        void ShowMessageBoxLimitExceeded(decimal? payAmount = null, int timeout = 30, bool returnToDefault = false);
        void LoadMiddlewareAccountEnterPage(Func<Task>? backAction = null, Func<Task>? nextAction = null, Func<Task>? mainMenuAction = null, bool pushCurrentToHistory = true, bool reloadPage = false);
        void ShowExceededMaxNonIdentifiedSumMessageBox(int timeout = 30);
        void ShowChangeServiceSelection(int timeout = 30);
        /// <summary>
        /// Its timeout default is 20, unlike the 30 used by most pop-ups here.
        /// </summary>
        void ShowPushIdentificationErrorPopup(int timeout = 20);

        /// <summary>
        /// Invokes an asynchronous operation on the UI thread.
        /// </summary>
        /// <param name="workItem">The operation to execute on the UI thread.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task InvokeOnUiAsync(Action workItem);

        /// <summary>
        /// Invokes an asynchronous operation on the UI thread.
        /// </summary>
        /// <param name="workItem">A delegate that returns a task representing the asynchronous work to execute on
        /// the UI thread.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task InvokeOnUiAsync(Func<Task> workItem);

        void ShowValidationFailedMessage();
        void ShowChooseVerificationMethodPopup(int timeout = 30);
        void CloseValidationWindow();
        /// <summary>
        /// clearContext defaults to true and isBackProcess to false; LoadFamilnyjPageIfContains
        /// takes the same isBackProcess flag.
        /// </summary>
        void LoadValidationPage(bool clearContext = true, bool isBackProcess = false);
        void LoadMiddlewarePhoneEnterPage(Func<Task>? backAction = null, Func<Task>? nextAction = null, Func<Task>? mainMenuAction = null, bool pushCurrentToHistory = true, bool reloadPage = false);
        void CloseKeyboard();
        void ShowSelecveldeNixTemplatePopup(PaymentTemplateInfo paymentTemplates, string data, int timeout = 30);
        /// <summary>
        /// Returns Task, so callers can await it, and only input is required. nextCallback differs
        /// from onNext by receiving an object? argument, and receiver is passed as a plain object?.
        /// </summary>
        Task ShowKeyboard(IInput input, IClienveldeNix? payment = null, string logoImageUrl = null, Func<Task>? onClose = null, Func<Task>? onBack = null, Func<Task>? onNext = null, object? receiver = null, Func<object?, Task>? nextCallback = null, GenericServiceItems? genericServiceItems = null);
        void ShowServiceMenu();
        void ShowOfferPopup(int timeout = 45);
        void ShowEnterFullNamePopup(Func<Task>? onNextAction = null, Func<Task>? onBackAction = null, int timeout = 45);
        void ShowNeedToSharePassportPopup(Func<Task>? onClose = null, int timeout = 45);
        void ShowLanguageSelectionPopupBox(int timeout = 30);
        void LoadPaymentInfoPage(bool pushCurrentToHistory = true);
        void ShowServiceDisabledPopup(int timeout = 30);
        void ShowMessageBoxPrintEncashmentCheck(string message, string encashmentCheck, int timeout = 30);
        /// <summary>
        /// With three LoadFinalPaymentPage overloads, a BindingList&lt;IClienveldeNix&gt; argument
        /// binds here because it is more specific than IList&lt;IClienveldeNix&gt;, which
        /// BindingList&lt;T&gt; implements. Other lists bind to the IList overload.
        /// </summary>
        void LoadFinalPaymentPage(BindingList<IClienveldeNix> clienveldeNixs);
        void LoadFinalPaymentPage(IList<IClienveldeNix> clienveldeNixs);
        /// <summary>
        /// payId is a long, the same type as mainPayId in the receipt popups.
        /// </summary>
        void ShowAreYouSureYouWantARefundPopup(long payId, int timeout = 30);
        void ShowRefundPhoneEnterPopup(int timeout = 60);
        void ShowRefundSmsCodeEnterPopup(RefundConfirmOtpMehtod confirmOtpMehtod, int timeout = 60);
        void LoadRefundSummaryPage(bool pushCurrentToHistory = true);
        /// <summary>
        /// Needs both the payment and its VerificationCheckDataResult; only pushCurrentToHistory
        /// has a default.
        /// </summary>
        void LoadPaymentInfoResultPage(IClienveldeNix clienveldeNix, VerificationCheckDataResult verification, bool pushCurrentToHistory = true);
        void ShowInfoPSPopup(int timeout = 60);
        void LoadSerchPage(bool pushCurrentToHistory = true);
        void LoadSummaryOrReceivePaymentPage();
        /// <summary>
        /// Both ShowDialogWindowMessageBox overloads share one parameter order and differ only in
        /// taking a uid or a literal message. rejectAction and timeoutAction are callbacks that
        /// ShowInfoMessageBox lacks.
        /// </summary>
        void ShowDialogWindowMessageBox(int uid, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, Func<Task>? okAction = null, Func<Task>? rejectAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, Func<Task>? timeoutAction = null, bool useGreenYesButton = false, bool isOverlay = false);
        void ShowDialogWindowMessageBox(string message, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, Func<Task>? okAction = null, Func<Task>? rejectAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, Func<Task>? timeoutAction = null, bool useGreenYesButton = false, bool isOverlay = false);
        void CloseAllWindows(bool closeValidationWindow = true);
        /// <summary>
        /// The communal loaders all return Task and default pushCurrentToHistory to true; each
        /// takes the data object for its page.
        /// </summary>
        Task LoadCommunalSelectValuePage(SelectValuePageData selectValuePageData, bool pushCurrentToHistory = true);
        Task LoadCommunalSelectValueSearchPage(SelectValuePageData selectValuePageData, bool pushCurrentToHistory = true);
        Task LoadCommunallItemsListPage(bool pushCurrentToHistory = true);
        Task LoadCommunalEnterAmountPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true);
        Task LoadCommunalDetailsPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true);
        /// <summary>
        /// These two popups are void and take a CommunalInfo with an isOverlay flag defaulting to
        /// false.
        /// </summary>
        void ShowPeriodEnterPopup(CommunalInfo communalInfo, bool isOverlay = false);
        void ShowComnunalCommissionPopup(CommunalInfo communalInfo, bool isOverlay = false);
        Task LoadCounterEditPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true);
        void LoadMultipleServicesPage(bool pushCurrentToHistory = true);
        void ShowChangeServiceSelectionPopup(int timeout = 30);
        void ShowNeedClientConfirmationForChangeServicePopup(Func<Task>? addService, int timeout = 30);
        void ShowSelectMobileServicePopup(int timeout = 45);
        void ShowSelectCreditCardServicePopup(int timeout = 45);
        void ShowPhoneEnterForChangeServicePopup(IClienveldeNix payment, int timeout = 45);
        void ShowAlternativeChangePopup(int timeout = 45);
        void LoadCartServiceSearchPage(bool pushCurrentToHistory = true);
        void LoadMultiplyServicesShowPage(bool pushCurrentToHistory = true);
        Task LoadStartVerificationPage();
        /// <summary>
        /// Returns Task&lt;bool&gt;, so the answer must be awaited before branching on it.
        /// </summary>
        Task<bool> CheckVerificationRequired();
        void GoToPreviousPageSkipVerification();
        void GoToStartServicePageSkipVerification(IClienveldeNix payment);
        void LoadChoosePaymentMethodPage(bool pushCurrentToHistory = true);
        void LoadServiceMenuAuthorizationPage();
        void LoadServiceMenuMainPage();
        /// <summary>
        /// A call with no arguments resolves here rather than to the overload with
        /// needCloseDialogWindow, since C# prefers a candidate that needs no default values.
        /// </summary>
        void NavigateBack();
        void LoadServiceMenuNewCertificatePage();
        void LoadServiceMenuCardRegistrationPage();
        /// <summary>
        /// Its timeout default of 180 is the largest in this interface.
        /// </summary>
        void ShowCloseCasseteInProgressPopup(int timeout = 180);
        /// <summary>
        /// errorText and errorDescription are both required strings.
        /// </summary>
        void ShowCloseCassetteErrorPopUp(string errorText, string errorDescription, int timeout = 30);
        void ShowSuccessfulEncashmentPopUp(int timeout = 30);
        void ShowCloseCassetteNetworkErrorPopUp(string message, int timeout = 30);
        void ShowTelegramTOPopup(int timeout = 60);
        Task LoadDateOfBirthRecipientEnterPage(Func<Task>? onNext = null, Func<Task>? onBack = null, bool pushCurrentToHistory = true);
        /// <summary>
        /// Adds approveAdditionalAction and additionalBtnText to the ShowDialogWindowMessageBox
        /// parameters, inserted before useGreenYesButton, so positional calls copied from that
        /// method would misalign.
        /// </summary>
        void ShowMessageBoxAdditionalDialogWindow(string message, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, Func<Task>? okAction = null, Func<Task>? rejectAction = null, Func<Task>? unloadAction = null, Func<Task>? closeAction = null, Func<Task>? timeoutAction = null, Func<Task>? approveAdditionalAction = null, string? additionalBtnText = null, bool useGreenYesButton = false, bool isOverlay = false);
        /// <summary>
        /// Takes the page as a string, like CurrentPageStr and PreviousPageStr, rather than as an
        /// IPage.
        /// </summary>
        void RemovePageFromHistory(string pageToRemove);
        /// <summary>
        /// Returns a bool for the caller to branch on; isBackProcess defaults to false.
        /// </summary>
        bool LoadFamilnyjPageIfContains(bool isBackProcess = false);
        void ShowFillInYourCardNumberQuicklyPopup(int timeout = 30);
        void ShowIbanNotLinkedPopup(Func<Task>? linkIban = null, int timeout = 30);
        void ShowIbanInfoPopup(LinkedIbanLimitsData ibanData, int timeout = 30);

        /// <summary>
        /// Both choices are optional Func&lt;Task&gt; callbacks, one named for going on without
        /// verification and one with it.
        /// </summary>
        void ShowSelectLimitPopup(Func<Task>? withoutVerification = null, Func<Task>? withVerification = null, int timeout = 30);

        void LoadIbanTransfersEnterTaxNumberPage();
        void LoadIbanTransfersIbanEnterPage();
        void LoadIbanTransfersPhoneLinkPagePage();
        void LoadIbanTransfersSendTransferPage();

        /// <summary>
        /// Unlike the void Show methods, the three TryShow methods take the payment and return a
        /// bool, so the caller can choose its next step from the result.
        /// </summary>
        bool TryShowIbanNotLinkedPopup(IClienveldeNix variable, int timeout = 30);

        bool TryShowIbanInfoPopup(IClienveldeNix variable, int timeout = 30);

        bool TryShowChooseLimitsPopup(IClienveldeNix variable, int timeout = 30);

        /// <summary>
        /// Returns Task, so callers can await the page change.
        /// </summary>
        Task LoadNexveldeNixMethodPageAsync();
    }
}
