/*
 * Coordinates everything the kiosk shows: page navigation through the router context, popups and
 * stacked overlays through the popup service, the on-screen keyboard, and a validation window that
 * also serves as a wait screen. Page lifecycle hooks record the current page, close leftover
 * windows and restart the page timer. Showing a popup pauses that timer and starts a separate
 * popup timer; closing the last popup resumes it. Both timers feed an are-you-here prompt and a
 * return to the default page. After validation, a fixed chain of payment variables picks the next
 * verification, data-entry page or popup, and otherwise the summary or cash page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Validation;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.LimitExceeded;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.AdditionalPages.EnterAmountPage;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.BNK.SelecveldeNixTemplate;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Mobile;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.CashToCard;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.AlternativeChange;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.ChangeServiceSelection;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.NeedClientConfirmationForChange;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CommunalDetails;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CommunalItemsList;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.PeriodEnter;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.ComnunalCommission;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.EnterAmount;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SearchLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.PaymentInfoResult;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.AreYouSureYouWantARefund;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.PhoneEnter;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.SmsCodeEnter;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanInfo;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanNotLinked;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.SelectLimit;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.EnterFullName.EnterFullNamePopup;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PassportEnterRequired.NeedToSharePassport;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.ChooseConfirmMethod;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.NoCallIsReceived;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.TelegramQr;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.PushIdentificationError;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PopupPages;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Search;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Summary.PaymentSummary;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Validation;
using Galdelin.Kiosk.App.PageRouter;
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.DI;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Common.UI;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Consts;
using Galdelin.Kiosk.Controls.Context.Data;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Interfaces;
using Interfaces.Authorizer;
using Interfaces.Languages;
using Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Providers.Implementations;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCasseteInProgress;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCassetteError;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.SuccessfulEncashment;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCassetteNetworkError;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.Validation;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.CommunalProperties;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CreditСardNotSupported;
using Garvifen.BusinessObjects.Ad;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashToCardWithCommissionWarn;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.StillWaitingForCall;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ІncorrectСode;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OtpResendLimit;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OtpRecallLimit;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PassportEnterRequired.SharePassport;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.TelegramTO;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationErrorMessage;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationError;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationFailed;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxInfo;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxDialog;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxAdditionalDialog;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Advertisement;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.RequisitesBox;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SendReceipt;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.PrintNotImpossible;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ShowQRLinkPopup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.NFC.FillInYourCardNumberQuickly;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.BoxPrintEncashmentCheck;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.InfoPS;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ServiceDisabled;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQr;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQrInTwoStep;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.SelectDiiaSharingDocumentType;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations
{
    /// <summary>
    /// Page state is held in CurrentPage, which the lifecycle hooks set. Popup state is never
    /// stored here: the properties at the end of the class read it from the popup service on every
    /// access, so they always show what that service holds. Many dependencies are Lazy or resolved
    /// on first use, so they are created only when a method first needs them. This also lets
    /// services that themselves depend on this manager be constructed before it is used.
    /// </summary>
    public class AppUIManager : IAppUIManager
    {
        private readonly ILogger<AppUIManager> _logger;
        private readonly IServiceResolver _serviceResolver;
        private readonly ValidationWindowService _validationWindow;
        private readonly PopupService _popupService;
        private readonly PopupKeyboardService _popupKeyboardService;
        private readonly ILanguageContext _languageContext;
        /// <summary>
        /// There are two independent timers. The page timer runs while no popup is open and is
        /// paused whenever one is shown. The popup timer times the top popup. The constructor wires
        /// their events to the handlers near the end of the class.
        /// </summary>
        private readonly PageTimeoutService _pageTimeoutService;
        private readonly PopupTimeoutService _popupTimeoutService;
        /// <summary>
        /// Shows and hides the are-you-here prompt, and raises OnNewClient when the user starts
        /// over from that prompt.
        /// </summary>
        private readonly AreYouHereService _areYouHereService;
        private readonly IRouterContext _routerContext;
        private readonly IClienveldeNixsContext _clienveldeNixsContext;
        private readonly IUIDispatcher _dispatcher;
        private readonly IPaymentMethodNavigationRouter _paymentMethodNavigationRouter;
        /// <summary>
        /// Each Lazy dependency is created on its first .Value access, not when the manager is
        /// constructed. The protected properties at the end of the class unwrap them.
        /// </summary>
        private readonly Lazy<ITimeoutContext> _timeoutContext;
        private readonly IPageProvider _pageProvider;
        private readonly Lazy<IPaymentsReceiver> _paymentsReceiver;
        private readonly Lazy<IPaymentFinalizer> _paymentFinalizer;
        private readonly Lazy<IAuthorizer> _authorizer;
        private readonly Lazy<IPageRouterPreValidator> _pageRouterPreValidator;
        private readonly Lazy<IClientServicesContext> _clientServicesContext;
        private readonly Lazy<IMultiplyClientServicesContext> _multiplyClientServicesContext;
        private readonly Lazy<IRequisitesValidator> _requisitesValidator;
        
        /// <summary>
        /// Resolved through the service resolver the first time the property is read, then cached
        /// in the backing field. Later reads reuse the same instance. The ad provider and keyboard
        /// factory below follow the same pattern.
        /// </summary>
        private IVerificationManager _verificationManager;
        private IVerificationManager VerificationManager => _verificationManager ??= _serviceResolver.Resolve<IVerificationManager>();
        
        private IAdProvider _adProvider;
        private IAdProvider AdProvider => _adProvider ??= _serviceResolver.Resolve<IAdProvider>();

        private IKeyboardFactory _keyboardFactory;
        private IKeyboardFactory KeyboardFactory
            => _keyboardFactory ??= _serviceResolver.Resolve<IKeyboardFactory>();

        
        /// <summary>
        /// The handlers subscribed here must be removed one for one in Dispose. Otherwise the timer
        /// and are-you-here services keep a reference to this manager and can call its handlers
        /// after it is gone.
        /// </summary>
        public AppUIManager(
            ILogger<AppUIManager> logger,
            IServiceResolver serviceResolver,
            ValidationWindowService validationWindow,
            PopupService popupService,
            PopupKeyboardService popupKeyboardService,
            PageTimeoutService pageTimeoutService,
            PopupTimeoutService popupTimeoutService,
            AreYouHereService areYouHereService,
            ILanguageContext languageContext,
            IRouterContext routerContext,
            IClienveldeNixsContext clienveldeNixsContext,
            IUIDispatcher dispatcher,
            IPaymentMethodNavigationRouter paymentMethodNavigationRouter,
            Lazy<ITimeoutContext> timeoutContext,
            Lazy<IPaymentsReceiver> paymentsReceiver,
            Lazy<IPaymentFinalizer> paymentFinalizer,
            IPageProvider pageProvider, 
            Lazy<IAuthorizer> authorizer, 
            Lazy<IPageRouterPreValidator> pageRouterPreValidator, 
            Lazy<IClientServicesContext> clientServicesContext,
            Lazy<IMultiplyClientServicesContext> multiplyClientServicesContext,
            Lazy<IRequisitesValidator> requisitesValidator)
        {
            _logger = logger;
            _validationWindow = validationWindow;
            _popupService = popupService;
            _pageTimeoutService = pageTimeoutService;
            _popupTimeoutService = popupTimeoutService;
            _popupKeyboardService = popupKeyboardService;
            _areYouHereService = areYouHereService;
            _languageContext = languageContext;
            _routerContext = routerContext;
            _clienveldeNixsContext = clienveldeNixsContext;
            _dispatcher = dispatcher;
            _paymentMethodNavigationRouter = paymentMethodNavigationRouter;
            _serviceResolver = serviceResolver;
            _timeoutContext = timeoutContext;
            _pageProvider = pageProvider;
            _paymentsReceiver = paymentsReceiver;
            _paymentFinalizer = paymentFinalizer;
            _authorizer = authorizer;
            _pageRouterPreValidator = pageRouterPreValidator;
            _clientServicesContext = clientServicesContext;
            _multiplyClientServicesContext = multiplyClientServicesContext;
            _requisitesValidator = requisitesValidator;
            
            // The page timer drives the half-time are-you-here prompt, the timeout that returns to
            // the default page, and the hiding of the prompt whenever the timer starts or stops.
            _pageTimeoutService.OnTimeout += OnPageTimeout;
            _pageTimeoutService.OnHalfTimeout += OnPageHalfTimeout;
            _pageTimeoutService.OnStart += OnPageStartTimeout;
            _pageTimeoutService.OnStop += OnPageStopTimeout;

            // The popup timer has the same four events, but its handlers read the top popup's
            // model to decide what to do.
            _popupTimeoutService.OnTimeout += OnPopupTimeout;
            _popupTimeoutService.OnHalfTimeout += OnPopupHalfTimeout;
            _popupTimeoutService.OnStart += OnPopupStartTimeout;
            _popupTimeoutService.OnStop += OnPopupStopTimeout;
            
            // Raised when the user chooses to start over from the are-you-here prompt.
            _areYouHereService.OnNewClient += OnNewClient;
        }

        /// <summary>
        /// The async variant only records the page. Unlike OnPageInitialized, it does not tell the
        /// router context that the page was initialized.
        /// </summary>
        public Task OnPageInitializedAsync(PageBase page)
        {
            CurrentPage = page;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the page and reports its URL, as built by NavigationManagerHelper, to the router
        /// context.
        /// </summary>
        public void OnPageInitialized(PageBase page)
        {
            CurrentPage = page;
            _routerContext.OnPageInitialized(NavigationManagerHelper.GetPageUrl(page));
        }
        
        /// <summary>
        /// Runs before OnPageLoaded, so CurrentPage is already correct while the new page is
        /// preparing its content.
        /// </summary>
        public Task OnPagePreLoaded(PageBase page)
        {
            CurrentPage = page;
            _routerContext.OnPagePreLoaded(NavigationManagerHelper.GetPageUrl(page));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Final lifecycle step. It closes windows left open by the previous page, starts the new
        /// page timer, runs any action the caller attached through LoadPage, and then tells the
        /// router the page has loaded.
        /// </summary>
        public Task OnPageLoaded(PageBase page)
        {
            _logger.LogInformation("Сторінка " + _routerContext.CurrentPage + " - завантажена.");
            CurrentPage = page;

            // With no current page, or a page that does not opt out, leftover windows are closed.
            if (CurrentPage?.CloseWindowsAllAfterLoad ?? true)
            {
                // Because ?? binds tighter than ?:, this reads as: if NeedCloseDialogWindow is
                // true or missing, close unless CloseDialogWindowAfterLoad is true; otherwise
                // keep. No params gives true. LoadPage with showWaitWindow sets
                // NeedCloseDialogWindow to false, which gives false, so the wait screen survives
                // the load.
                var needCloseDialogWindow = PageParams?.NeedCloseDialogWindow ?? true ? !PageParams?.CloseDialogWindowAfterLoad ?? true : false;
                CloseAllWindows(needCloseDialogWindow);
            }
            
            // Must come after CloseAllWindows, which stops the page timer. In the reverse order
            // the new timer would be stopped straight away.
            StartPageTimer(page);
            // Runs the caller's actionAfterLoad from LoadPage, if one was given, once windows are
            // closed and the timer is running.
            PageParams?.ActionAfterLoad.InvokeNullable();
            // Stops the separate timeout context, so only the page timer started just above is
            // left running for this page.
            _timeoutContext?.Value?.Stop();
            
            _routerContext.OnPageLoaded(NavigationManagerHelper.GetPageUrl(page));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prefers the current page's own UI invoker and falls back to the app dispatcher. If
        /// neither exists, a completed task is returned and the work item is not run.
        /// </summary>
        public Task InvokeOnUiAsync(Action workItem) => 
            CurrentPage?.InvokeOnUiAsync(workItem) ?? _dispatcher?.InvokeAsync(workItem) ?? Task.CompletedTask;

        public Task InvokeOnUiAsync(Func<Task> workItem) =>
            CurrentPage?.InvokeOnUiAsync(workItem) ?? _dispatcher?.InvokeAsync(workItem) ?? Task.CompletedTask;
        
        public void ShowValidationWindow()
        {
            ShowValidationWindowInternal();
        }

        /// <summary>
        /// Reuses the validation window with a WaitScreen component as its content. The optional
        /// uid is passed through as the screen's UidHeader.
        /// </summary>
        public void ShowWaitWindow(int? uid = null)
        {
            var hideArgs = new ShowArgs()
            {
                Content = (builder) =>
                {
                    builder.OpenComponent<WaitScreen>(0);
                    builder.AddAttribute(1, nameof(WaitScreen.UidHeader), uid);
                    builder.CloseComponent();
                }
            };
            ShowValidationWindowInternal(hideArgs);
        }

        /// <summary>
        /// An overlay model closes only the top overlay and restarts the popup timer for whatever
        /// is now on top. Any other model, or null, clears every popup, hides the validation
        /// window, resumes the page timer and stops the popup timer.
        /// </summary>
        public void CloseDialogWindow(IPopupModel model, bool closeKeyboard = true)
        {
            if (closeKeyboard)
            {
                CloseKeyboard();
            }
            
            // Called before any clearing so that Popup still refers to the popup being closed when
            // its WindowClosing hook runs.
            InokeCloseNotifiable();
            
            if (model != null && model.IsOverlay)
            {
                // Only the overlay branch skips InokeClosedNotifiable. The base popup stays open,
                // so its WindowClosed hook must not run yet.
                _popupService.CloseTopOverlay();
                AfterClosePopupOverlay();
            }
            else
            {
                // Clearing first fills LastClosedPopup in the popup service, which
                // InokeClosedNotifiable then reads.
                _popupService.ClearAll();
                CloseValidationWindowInternal();
                InokeClosedNotifiable();
            }
            
            // Timers switch back to the page only when no popup can remain open. After an overlay
            // closes, the page stays paused.
            if (model == null || !model.IsOverlay)
            {
                _pageTimeoutService.Resume();
                _popupTimeoutService.Stop();
            }
        }

        /// <summary>
        /// Same as the model overload with a null model: everything is closed and the page timer
        /// resumes.
        /// </summary>
        public void CloseDialogWindow(bool closeKeyboard = true)
        {
            if (closeKeyboard)
            {
                CloseKeyboard();
            }
            
            InokeCloseNotifiable();
            
            _popupService.ClearAll();
            CloseValidationWindowInternal();
            
            InokeClosedNotifiable();
            
            _pageTimeoutService.Resume();
            _popupTimeoutService.Stop();
        }

        /// <summary>
        /// Returns early when no popup is open, so in that case the page's WindowClosing hook is
        /// not called either. Each hook has its own try block, so an exception in the popup's hook
        /// does not stop the page's hook from running.
        /// </summary>
        private void InokeCloseNotifiable()
        {
            if (Popup == null)
            {
                return;
            }
            try
            {
                ((ICloseNotifiable) Popup)?.WindowClosing();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error during invoke Popup ICloseNotifiable");
            }

            try
            {
                (CurrentPage as ICloseNotifiable)?.WindowClosing();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error during invoke Page ICloseNotifiable");
            }
        }
        
        /// <summary>
        /// The popup's WindowClosed runs first. FinalizeClosedPopup sits in finally, so the popup
        /// service finishes its cleanup even if that hook throws. The page's WindowClosed runs
        /// last.
        /// </summary>
        private void InokeClosedNotifiable()
        {
            var closedPopup = LastClosedPopup;
            if (closedPopup == null)
            {
                return;
            }
            try
            {
                ((ICloseNotifiable) closedPopup).WindowClosed();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error during invoke Popup ICloseNotifiable.WindowClosed");
            }
            finally
            {
                _popupService.FinalizeClosedPopup();
            }
            
            try
            {
                (CurrentPage as ICloseNotifiable)?.WindowClosed();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error during invoke Page ICloseNotifiable.WindowClosed");
            }
        }

        public void CloseValidationWindow()
        {
            CloseValidationWindowInternal();
        }
        
        /// <summary>
        /// The optional args are passed on to the validation window's Hide unchanged.
        /// </summary>
        private void CloseValidationWindowInternal(HideArgs hideArgs = null)
        {
            _validationWindow.Hide(hideArgs);
        }

        /// <summary>
        /// ShowWaitWindow passes args that carry the wait-screen content. ShowValidationWindow
        /// passes none.
        /// </summary>
        private void ShowValidationWindowInternal(ShowArgs hideArgs = null)
        {
            _validationWindow.Show(hideArgs);
        }

        /// <summary>
        /// Also hides the are-you-here prompt and stops both timers, so a caller that wants the
        /// page to keep timing must restart the page timer afterwards, as OnPageLoaded does.
        /// Passing false leaves the validation window, which may be showing the wait screen, on
        /// screen.
        /// </summary>
        public void CloseAllWindows(bool closeValidationWindow = true)
        {
            CloseKeyboard();
            InokeCloseNotifiable();
            
            _popupService.ClearAll();
            if (closeValidationWindow)
            {
                CloseValidationWindowInternal();
            }
            
            InokeClosedNotifiable();

            _areYouHereService.Hide(null);
            _pageTimeoutService.Stop();
            _popupTimeoutService.Stop();
        }

        /// <summary>
        /// RunSync blocks the caller until the keyboard has been cleared. Every close method calls
        /// this first, so the keyboard is gone before popups close.
        /// </summary>
        public void CloseKeyboard() => _popupKeyboardService.ClearAsync().RunSync();

        /// <summary>
        /// The uid overload translates the "Text" entry for tagUid (the dictionary's placeholder when
        /// it has none), and passes its flags by position to the string overload.
        /// </summary>
        public void ShowInfoMessageBox(int tagUid, int timeout = 10, bool isErrorMessage = false,
            bool isOverlay = false,
            Func<Task> okAction = null, 
            Func<Task> unloadAction = null, 
            Func<Task> closeAction = null,
            bool returnToDefaultPage = false)
            => this.ShowInfoMessageBox(_languageContext.Translate(tagUid),
                timeout, isErrorMessage, returnToDefaultPage, okAction, unloadAction, closeAction, isOverlay);

        /// <summary>
        /// The default timeout is 10 seconds, shorter than the 30 most popups here use. Every null
        /// callback becomes EventCallback.Empty, so the component can invoke it without a null
        /// check.
        /// </summary>
        public void ShowInfoMessageBox(
            string message,
            int timeout = 10,
            bool isErrorMessage = false,
            bool returnToDefaultPage = false,
            Func<Task> okAction = null,
            Func<Task> unloadAction = null,
            Func<Task> closeAction = null,
            bool isOverlay = false)
        {
            var model = new MessageBoxInfoModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Message = message,
                IsError = isErrorMessage,
                ReturnToDefaultPage = returnToDefaultPage,
                OnOk = okAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, okAction),
                OnClose = closeAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, closeAction),
                OnUnloadAction = unloadAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, unloadAction),
            };


            
            // An overlay stacks on top of any open popup. Otherwise ShowMessageBox replaces the
            // base popup.
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(MessageBoxInfo), model);
            }
            else
            {
                this.ShowMessageBox(typeof(MessageBoxInfo), model);
            }
        }

        /// <summary>
        /// The text is used as both the translation key and the fallback, so text with no
        /// translation is shown as it was given.
        /// </summary>
        public void ShowInfoMessageBoxWithTryTranslate(string text, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false,
            Func<Task> okAction = null, 
            Func<Task> unloadAction = null, 
            Func<Task> closeAction = null,
            bool isOverlay = false)
        {
            var translated = _languageContext.Translate(text, text);
            this.ShowInfoMessageBox(translated, timeout, isErrorMessage, returnToDefaultPage, okAction, unloadAction, closeAction, isOverlay);
        }

        /// <summary>
        /// A uid of 0 skips the lookup and shows an empty message.
        /// </summary>
        public void ShowDialogWindowMessageBox(int uid, int timeout = 30, bool isErrorMessage = false,
            bool returnToDefaultPage = false, Func<Task> okAction = null, 
            Func<Task> rejectAction = null, 
            Func<Task> unloadAction = null, 
            Func<Task> closeAction = null,
            Func<Task> timeoutAction = null,
            bool useGreenYesButton = false,
            bool isOverlay = false)
        {
            var message = string.Empty;
            if (uid != 0)
            {
                message = _languageContext.Translate(uid);
            }

            ShowDialogWindowMessageBox(message, timeout, isErrorMessage, returnToDefaultPage, okAction, rejectAction, unloadAction, closeAction, timeoutAction, useGreenYesButton, isOverlay);
        }

        public void ShowDialogWindowMessageBox(string message, int timeout = 30, bool isErrorMessage = false, 
            bool returnToDefaultPage = false, 
            Func<Task> okAction = null,
            Func<Task> rejectAction = null, 
            Func<Task> unloadAction = null, 
            Func<Task> closeAction = null,
            Func<Task> timeoutAction = null,
            bool useGreenYesButton = false,
            bool isOverlay = false)
        {
            // Each given action is wrapped in an EventCallback whose receiver is this manager.
            var model = new MessageBoxDialogWindowModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Message = message,
                IsError = isErrorMessage,
                UseGreenYesButton = useGreenYesButton,
                ReturnToDefaultPage = returnToDefaultPage,
                OnOk = okAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, okAction),
                OnClose = closeAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, closeAction),
                OnUnloadAction = unloadAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, unloadAction),
                OnTimeout = timeoutAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, timeoutAction),
                OnReject = rejectAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, rejectAction),
            };


            
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(MessageBoxDialogWindow), model);
            }
            else
            {
                this.ShowMessageBox(typeof(MessageBoxDialogWindow), model);
            }
        }
        
        /// <summary>
        /// Works like the dialog message box, with a third button whose handler is
        /// approveAdditionalAction and whose label is additionalBtnText.
        /// </summary>
        public void ShowMessageBoxAdditionalDialogWindow(string message, int timeout = 30, bool isErrorMessage = false, 
            bool returnToDefaultPage = false, 
            Func<Task> okAction = null,
            Func<Task> rejectAction = null, 
            Func<Task> unloadAction = null, 
            Func<Task> closeAction = null,
            Func<Task> timeoutAction = null,
            Func<Task> approveAdditionalAction = null,
            string additionalBtnText = null,
            bool useGreenYesButton = false,
            bool isOverlay = false)
        {
            var model = new MessageBoxAdditionalDialogWindowModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Message = message,
                IsError = isErrorMessage,
                UseGreenYesButton = useGreenYesButton,
                ReturnToDefaultPage = returnToDefaultPage,
                OnOk = okAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, okAction),
                OnClose = closeAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, closeAction),
                OnUnloadAction = unloadAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, unloadAction),
                OnTimeout = timeoutAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, timeoutAction),
                OnApproveAdditional = approveAdditionalAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, approveAdditionalAction),
                OnReject = rejectAction == null ? EventCallback.Empty : EventCallback.Factory.Create(this, rejectAction),
                AdditionalBtnText = additionalBtnText
            };


            
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(MessageBoxAdditionalDialogWindow), model);
            }
            else
            {
                this.ShowMessageBox(typeof(MessageBoxAdditionalDialogWindow), model);
            }
        }

        /// <summary>
        /// The same callback is bound to both close and timeout, so it runs whether the user
        /// dismisses the popup or lets it expire.
        /// </summary>
        public void ShowCreditСardNotSupportedPopup(string cardNumber, int timeout = 30, Func<Task> notSelectNewServiceCallback = null)
        {
            var model = new CreditСardNotSupportedPopupModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                CardNumber = cardNumber,
                OnClose = notSelectNewServiceCallback == null ? EventCallback.Empty : EventCallback.Factory.Create(this, notSelectNewServiceCallback),
                OnTimeout = notSelectNewServiceCallback == null ? EventCallback.Empty : EventCallback.Factory.Create(this, notSelectNewServiceCallback),
            };

            this.ShowMessageBox(typeof(CreditСardNotSupportedPopup), model);
        }

        /// <summary>
        /// OnOk is bound only when a handler is given. OnBanks is always bound, to
        /// OpenBanksGroupForUnknownBin.
        /// </summary>
        public void ShowCashToCardWithCommissionWarn(
            Func<Task> onPayWithCommission = null,
            int timeout = 30)
        {
            var model = new CashToCardWithCommissionWarnModel
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            if (onPayWithCommission != null)
            {
                model.OnOk = EventCallback.Factory.Create(this, onPayWithCommission);
            }

            model.OnBanks = EventCallback.Factory.Create(this, OpenBanksGroupForUnknownBin);

            this.ShowMessageBox(typeof(CashToCardWithCommissionWarnMessageBox), model);
        }

        /// <summary>
        /// LoadDefaultPage runs first because it may call DisplayContext.Reset. The group change
        /// and SkipCardBinsCheck are applied afterwards, so that reset cannot come after them.
        /// </summary>
        private void OpenBanksGroupForUnknownBin()
        {
            _logger.LogInformation("Невідомий BIN: клієнт пішов обирати банк у «Банки та фін. послуги».");
            this.LoadDefaultPage();
            _clientServicesContext.Value.DisplayContext.ChangeGroupId(_clienveldeNixsContext.BankGroupId);
            _clientServicesContext.Value.DisplayContext.SkipCardBinsCheck = true;
        }
        
        public void ShowStillWaitingForCallPopup(int timeout = 30, Func<Task> onOk = null)
        {
            var model = new StillWaitingForCallModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };
            if (onOk != null)
            {
                model.OnOk = EventCallback.Factory.Create(this, onOk);
            }

            this.ShowMessageBox(typeof(StillWaitingForCallPopup), model);
        }
        
        /// <summary>
        /// Both uids and literal strings are passed to the component as they are. The popup
        /// component decides which one to display.
        /// </summary>
        public void ShowІncorrectСodePopup(int headerUid, int messsageUid, 
            string header = null,
            string message = null,
            int timeout = 30)
        {
            var model = new ІncorrectСodeModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                UidHeader = headerUid,
                Header = header,
                UidMessage = messsageUid,
                Message = message,
            };

            this.ShowMessageBox(typeof(ІncorrectСodePopup), model);
        }
        
        public void ShowOtpResendLimitPopup(int timeout = 30)
        {
            var model = new OtpResendLimitModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(OtpResendLimitPopup), model);
        }
        
        public void ShowOtpRecallLimitPopup(int timeout = 30)
        {
            var model = new OtpRecallLimitModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(OtpRecallLimitPopup), model);
        }
        
        public void ShowValidationErrorMessageBox(int timeout = 30)
        {
            var model = new ValidationErrorMessageModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(ValidationErrorMessageBox), model);
        }
        
        public void ShowValidationErrorBox(int timeout = 30)
        {
            var model = new ValidationErrorModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(ValidationErrorBox), model);
        }
        
        public void ShowValidationFailedBox(int timeout = 30)
        {
            var model = new ValidationFailedModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(ValidationFailedBox), model);
        }
        
        /// <summary>
        /// Checks run in priority order: use_validation_error_message_box wins over
        /// validate_message, and the generic failed box is the fallback when neither variable is
        /// set.
        /// </summary>
        public void ShowValidationFailedMessage()
        {
            if (ClienveldeNix.HasNotNullVariable("use_validation_error_message_box"))
            {
                ShowValidationErrorMessageBox();
            }
            else if (ClienveldeNix.HasNotNullVariable("validate_message"))
            {
                ShowValidationErrorBox();
            }
            else
            {
                ShowValidationFailedBox();
            }
        }

        /// <summary>
        /// These actions are stored on the model as raw Func delegates rather than EventCallbacks,
        /// so the popup itself calls them.
        /// </summary>
        public void ShowChooseConfirmCnsMethodPopup(
            Func<Task> sendCodeInTelegramAction = null,
            Func<Task> callMeAction = null,
            Func<Task> notSelectAction = null,
            Func<Task> callYourselfAction = null,
            int timeout = 30,
            bool isFirtsSelect = false, 
            bool useCallButton = true)
        {
            var model = new ChooseConfirmMethodModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                IsFirstSelect = isFirtsSelect,
                UseCallButton = useCallButton,
                SendCodeInTelegramAction = sendCodeInTelegramAction,
                CallMeAction = callMeAction,
                CallYourselfAction = callYourselfAction,
                NotSelectAction = notSelectAction,
            };

            this.ShowMessageBox(typeof(ChooseConfirmMethodPopup), model);
        }

        public void ShowNoCallIsReceivedPopup(
            int timeout = 30,
            Func<Task> okAction = null)
        {
            var model = new NoCallIsReceivedModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            if (okAction != null)
            {
                model.OnOk = EventCallback.Factory.Create(this, okAction);
            }

            this.ShowMessageBox(typeof(NoCallIsReceivedPopup), model);
        }
        
        public void ShowTelegramQrPopup(
            int timeout = 30)
        {
            var model = new TelegramQrModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };
            this.ShowMessageBox(typeof(TelegramQrPopup), model);
        }
        
        /// <summary>
        /// The payment is optional and is passed to the component as it is. The overlay flag works
        /// as in ShowInfoMessageBox.
        /// </summary>
        public void ShowRequisitesBox(IClienveldeNix clienveldeNix = null, int timeout = 30, bool isOverlay = false)
        {
            var model = new RequisiteMessageBoxModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                ClienveldeNix = clienveldeNix
            };


            
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(RequisiteMessageBox), model);
            }
            else
            {
                this.ShowMessageBox(typeof(RequisiteMessageBox), model);
            }
        }
        
        public void ShowSendEmailReceiptPopup(long mainPayId, int timeout = 30)
        {
            var model = new SendEmailReceiptModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                MainPayId = mainPayId
            };

            this.ShowMessageBox(typeof(SendEmailReceipt), model);
        }
        
        public void ShowSaveReceiptPopup(long mainPayId, int? batchId = null, int timeout = 30)
        {
            var model = new SaveReceiptModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                MainPayId = mainPayId,
                BatchId = batchId
            };

            this.ShowMessageBox(typeof(SaveReceiptPopup), model);
        }

        public void ShowReceiptSavedPopup(int timeout = 30)
        {
            var model = new ReceiptSavedModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(ReceiptSaved), model);
        }

        public void ShowPrintNotImpossiblePopup(int timeout = 30)
        {
            var model = new PrintNotImpossibleModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(PrintNotImpossiblePopup), model);
        }

        /// <summary>
        /// ReturnToDefaultPage and the optional amount are stored on the model. The popup component
        /// acts on them.
        /// </summary>
        public void ShowMessageBoxLimitExceeded(decimal? payAmount = null, int timeout = 30, bool returnToDefault = false)
        {
            var model = new MessageBoxLimitExceededModel()
            {
                PayAmount = payAmount,
                ReturnToDefaultPage = returnToDefault,
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(MessageBoxLimitExceeded), model);
        }



        /// <summary>
        /// Adds five seconds to the given value, so the default 30 gives a 35-second popup.
        /// </summary>
        public void ShowExceededMaxNonIdentifiedSumMessageBox(int timeout = 30)
        {
            var model = new Components.MessageBoxes.ExceededMaxNonIdentifiedSum.ExceededMaxNonIdentifiedSumMessageBoxModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5)
            };

            this.ShowMessageBox(typeof(Components.MessageBoxes.ExceededMaxNonIdentifiedSum.ExceededMaxNonIdentifiedSumMessageBox), model);
        }

        public void ShowChangeServiceSelection(int timeout = 30)
        {
            this.ShowChangeServiceSelectionPopup(timeout);
        }

        public void ShowPushIdentificationErrorPopup(int timeout = 20)
        {
            var model = new PushIdentificationErrorModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            ShowMessageBox(typeof(PushIdentificationErrorPopup), model);
        }

        /// <summary>
        /// DoNotCloseValidationVindow makes BeforeShowPopup leave the validation window open behind
        /// the QR popup. The timeout is padded by five seconds, so the default 200 becomes 205.
        /// UseRefreshQr is turned off here, while the sign variant below leaves the model default.
        /// </summary>
        public void ShowDiiaQrPopup(VerificationMethodModel method, int timeout = 200)
        {
            var model = new DiiaQrModel
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5),
                VerificationMethodModel = method,
                DoNotCloseValidationVindow = true,
                UseRefreshQr = false
            };

            ShowMessageBox(typeof(DiiaQrPopup), model);
        }
        
        public void ShowDiiaQrSignPopup(VerificationMethodModel method, int timeout = 200)
        {
            var model = new DiiaQrModel
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5),
                VerificationMethodModel = method,
                DoNotCloseValidationVindow = true
            };

            ShowMessageBox(typeof(DiiaQrPopup), model);
        }
        
        /// <summary>
        /// The two-step and document-type popups use the same padding and keep the validation
        /// window visible.
        /// </summary>
        public void ShowDiiaQrInTwoStepPopup(VerificationMethodModel method, int timeout = 200)
        {
            var model = new DiiaQrInTwoStepModel
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5),
                VerificationMethodModel = method,
                DoNotCloseValidationVindow = true
            };

            ShowMessageBox(typeof(DiiaQrInTwoStepPopup), model);
        }
        
        public void ShowSelectDiiaSharingDocumentTypePopup(VerificationMethodModel method, int timeout = 40)
        {
            var model = new SelectDiiaSharingDocumentTypeModel
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5),
                VerificationMethodModel = method,
                DoNotCloseValidationVindow = true
            };

            ShowMessageBox(typeof(SelectDiiaSharingDocumentTypePopup), model);
        }

        /// <summary>
        /// The offer popup enables both the are-you-here prompt and the activity tracker, so at
        /// half time the user is asked whether they are still present.
        /// </summary>
        public void ShowOfferPopup(int timeout = 45)
        {
            var model = new Components.MessageBoxes.OfferBox.OfferPopupModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            ShowMessageBox(typeof(Components.MessageBoxes.OfferBox.OfferPopup), model, useAreYouHere: true, useActivityTracker: true);
        }

        public void ShowQRLinkPopup(LinkFragment link, int timeout = 20)
        {
            var model = new ShowQRLinkModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Link = link
            };

            ShowMessageBox(typeof(ShowQRLink), model);
        }

        public void ShowServiceQrPopup(int timeout = 30)
        {
            var model = new ServiceQrPopupModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            ShowMessageBox(typeof(ServiceQrPopup), model);
        }

        /// <summary>
        /// Returns true only when an ad was found and the popup was shown. Any exception is logged
        /// and reported as false, so callers can move on without an ad.
        /// </summary>
        public bool ShowAdvertisementPopup(AdPlace adPlace = AdPlace.Advertisement, int timeout = 60, int? serviceId = null)
        {
            try
            {
                // Uses the payment in progress, or the last one when none is current, to pick the
                // service and the ad tags.
                var payment = _clienveldeNixsContext.CurrentItem ?? _clienveldeNixsContext.LastItem;

                // An explicit serviceId always wins. Otherwise a positive ServiceId from the
                // payment is used, and 0 or less means no service filter.
                if (serviceId == null && payment != null && payment.ServiceId > 0)
                {
                    serviceId = payment.ServiceId;
                }

                var ad = AdProvider.Get(adPlace, serviceId, AdBanner.GetAdTags(payment));

                if (ad == null)
                {
                    return false;
                }
                
                // Only an ad time above 5 seconds overrides the timeout. An AdTime of 12 gives 12
                // seconds, while an AdTime of 5 keeps the default 60.
                if (ad.AdTime > 5)
                {
                    timeout = ad.AdTime;
                }

                _logger.LogInformation("Показ рекламного попапу {AdPlace}: реклама {AdId}, банер {AdDataId}, таймаут {Timeout} с",
                    adPlace, ad.AdId, ad.AdDataId, timeout);

                // On the payment summary placement the ad's action is turned off. Every other
                // placement leaves it on.
                var model = new AdvertisementPopupModel()
                {
                    Ad = ad,
                    IsActionEnabled = adPlace != AdPlace.PaymentSummary,
                    Timeout = TimeSpan.FromSeconds(timeout)
                };

                ShowMessageBox(typeof(AdvertisementPopup), model);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Не вдалося показати рекламний попап {AdPlace}", adPlace);
                return false;
            }
        }

        /// <summary>
        /// Maps a popup route to its popup method. Only the service QR route is known; any other
        /// route returns false without logging, so the caller can treat it as an ordinary page.
        /// </summary>
        public bool LoadPopupPage(string page)
        {
            switch (page)
            {
                case "PopupPages/ServiceQrPopup":
                    this.ShowServiceQrPopup();
                    break;
                default:
                    return false;
            }

            _logger.LogInformation("Відкриття попап-сервіса: " + page);
            return true;
        }

        /// <summary>
        /// CloseAllPopupsOnTimeout is false, so when this overlay times out OnPopupTimeout closes
        /// only the overlay and the popup under it stays open.
        /// </summary>
        public void ShowQRLinkPopupOverlay(LinkFragment link, int timeout = 20)
        {
            var model = new ShowQRLinkModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                CloseAllPopupsOnTimeout = false,
                Link = link
            };

            ShowMessageBoxOverlay(typeof(ShowQRLink), model);
        }
        
        /// <summary>
        /// Keeps the validation window open behind the chooser and pads the timeout by five
        /// seconds.
        /// </summary>
        public void ShowChooseVerificationMethodPopup(int timeout = 30)
        {
            var model = new Components.Pages.Verification.ChooseMethod.ChooseMethodModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout + 5),
                DoNotCloseValidationVindow = true
            };

            ShowMessageBox(typeof(Components.Pages.Verification.ChooseMethod.ChooseMethodPopup), model);
        }
        
        public void ShowSelecveldeNixTemplatePopup(PaymentTemplateInfo paymentTemplates, string data, int timeout = 30)
        {
            
            var model = new SelecveldeNixTemplateModel
            {
                PaymentTemplates = paymentTemplates,
                DisplayDetails = data,
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            ShowMessageBox(typeof(SelecveldeNixTemplatePopup), model);
        }
        
        public void ShowLanguageSelectionPopupBox(int timeout = 30)
        {
            var model = new Components.MessageBoxes.LanguageSelection.LanguageSelectionModel
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(Components.MessageBoxes.LanguageSelection.LanguageSelectionPopup), model);
        }
        
        
        /// <summary>
        /// The message is translated with itself as the fallback, and the encashment check text is
        /// passed through unchanged.
        /// </summary>
        public void ShowMessageBoxPrintEncashmentCheck(string message, string encashmentCheck, int timeout = 30)
        {
            var model = new MessageBoxPrintEncashmentCheckModel
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Message = _languageContext.Translate(message, message),
                EncshmentCheck = encashmentCheck
            };

            this.ShowMessageBox(typeof(MessageBoxPrintEncashmentCheck), model);
        }

        public void ShowServiceDisabledPopup(int timeout = 30)
        {
            var model = new ServiceDisabledModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(ServiceDisabledPopup), model);
        }

        public void ShowAreYouSureYouWantARefundPopup(long payId, int timeout = 30)
        {
            var model = new AreYouSureYouWantARefundModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                PayId = payId
            };

            this.ShowMessageBox(typeof(AreYouSureYouWantARefundPopup), model);
        }
        
        public void ShowRefundPhoneEnterPopup(int timeout = 60)
        {
            var model = new PhoneEnterModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(PhoneEnterPopup), model);
        }

        public void ShowRefundSmsCodeEnterPopup(Garvifen.BusinessObjects.RefundPaymentData.RefundConfirmOtpMehtod confirmOtpMehtod, int timeout = 60)
        {
            var model = new SmsCodeEnterModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                ConfirmOtpMehtod = confirmOtpMehtod,
            };

            this.ShowMessageBox(typeof(SmsCodeEnterPopup), model);
        }
        
        public void ShowInfoPSPopup(int timeout = 60)
        {
            var model = new InfoPSModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(InfoPSPopup), model);
        }
        
        public void ShowChangeServiceSelectionPopup(int timeout = 30)
        {
            var model = new ChangeServiceSelectionModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(ChangeServiceSelectionPopup), model);
        }
        
        /// <summary>
        /// The change-service and mobile pickers turn on both the are-you-here prompt and the
        /// activity tracker for their 45-second timers.
        /// </summary>
        public void ShowSelectMobileServicePopup(int timeout = 45)
        {
            var model = new SelectMobileServiceModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(SelectMobileService), model, useAreYouHere: true, useActivityTracker: true);
        }
        
        public void ShowSelectCreditCardServicePopup(int timeout = 45)
        {
            var model = new SelectCreditCardServiceModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(SelectCreditCardService), model, useAreYouHere: true, useActivityTracker: true);
        }
        
        public void ShowPhoneEnterForChangeServicePopup(IClienveldeNix payment, int timeout = 45)
        {
            var model = new PhoneEnterForChangeServiceModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                ClienveldeNix = payment
            };

            this.ShowMessageBox(typeof(PhoneEnterForChangeService), model, useAreYouHere: true, useActivityTracker: true);
        }
        
        public void ShowAlternativeChangePopup(int timeout = 45)
        {
            var model = new AlternativeChangeModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(AlternativeChangePopup), model, useAreYouHere: true, useActivityTracker: true);
        }
        
        /// <summary>
        /// The add-service action is stored as a raw Func on the model, so the popup decides when
        /// to call it.
        /// </summary>
        public void ShowNeedClientConfirmationForChangeServicePopup(Func<Task> addService, int timeout = 30)
        {
            var model = new NeedClientConfirmationForChangeModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                AddChangeServiceAction = addService
            };

            this.ShowMessageBox(typeof(NeedClientConfirmationForChangePopup), model);
        }

        /// <summary>
        /// StartTimer restarts whichever timer is active at this moment, before ShowMessageBox
        /// pauses the page timer and starts the popup timer with 180 seconds.
        /// </summary>
        public void ShowCloseCasseteInProgressPopup(int timeout = 180)
        {
            var model = new CloseCasseteInProgressModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };
            StartTimer();

            this.ShowMessageBox(typeof(CloseCasseteInProgressPopup), model);
        }
        
        public void ShowCloseCassetteErrorPopUp(string errorText, string errorDescription, int timeout = 30)
        {
            var model = new CloseCassetteErrorModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                ErrorText = errorText,
                ErrorDescription = errorDescription
            };

            this.ShowMessageBox(typeof(CloseCassetteErrorPopup), model);
        }

        public void ShowSuccessfulEncashmentPopUp(int timeout = 30)
        {
            var model = new SuccessfulEncashmentModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(SuccessfulEncashmentPopup), model);
        }
        
        public void ShowCloseCassetteNetworkErrorPopUp(string message, int timeout = 30)
        {
            var model = new CloseCassetteNetworkErrorModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Message = message,
            };

            this.ShowMessageBox(typeof(CloseCassetteNetworkErrorPopup), model);
        }
        
        public void ShowTelegramTOPopup(int timeout = 60)
        {
            var model = new TelegramTOModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            this.ShowMessageBox(typeof(TelegramTOPopup), model);
        }
        
        public void ShowIbanNotLinkedPopup(Func<Task> linkIban = null, int timeout = 30)
        {
            var model = new IbanNotLinkedModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                OnOk = linkIban == null ? EventCallback.Empty : EventCallback.Factory.Create(this, linkIban),
            };

            this.ShowMessageBox(typeof(IbanNotLinkedPopup), model);
        }

        /// <summary>
        /// The live-value pickers use the are-you-here prompt without the activity tracker. The
        /// selection handler is stored as a raw Func on the model.
        /// </summary>
        public void ShowSelectLiveValuePopup(
            ISelectValue selectInput,
            Func<KeyValueEventArgs, Task> valueSelected = null, 
            int timeout = 60)
        {
            var model = new SelectLiveValueModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Input = selectInput,
                ValueSelected = valueSelected,
            };

            this.ShowMessageBox(typeof(SelectLiveValuePopup), model, useAreYouHere: true, useActivityTracker: false);
        }

        public void ShowSearchLiveValuePopup(
            ISelectValue selectInput,
            Func<KeyValueEventArgs, Task> valueSelected = null,
            int timeout = 60)
        {
            var model = new SearchLiveValueModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                Input = selectInput,
                ValueSelected = valueSelected
            };

            this.ShowMessageBox(typeof(SearchLiveValuePopup), model, useAreYouHere: true, useActivityTracker: false);
        }

        public void ShowFillInYourCardNumberQuicklyPopup(int timeout = 30)
        {
            var model = new FillInYourCardNumberQuicklyModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
            };

            this.ShowMessageBox(typeof(FillInYourCardNumberQuicklyMessageBox), model);
        }

        /// <summary>
        /// Returns false only when iban_not_linked is missing. Once the variable is present, the
        /// result is true whether the popup or the error box ends up on screen.
        /// </summary>
        public bool TryShowIbanNotLinkedPopup(IClienveldeNix variable, int timeout = 30)
        {
            if (!variable.TryGetVariable<string>("iban_not_linked", out _))
            {
                return false;
            }
            
            try
            {
                this.ShowIbanNotLinkedPopup(timeout: timeout);
                // The flag is removed only after the popup has opened. If showing it throws, the
                // flag stays and the catch shows the error box instead.
                variable.Remove("iban_not_linked");
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // The uid is turned into a string so that it goes through the
                // translate-with-fallback path. Unloading the error box returns to the default
                // page.
                this.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true,
                    unloadAction: async () => this.LoadDefaultPage());
            }

            return true;
        }
        
        public void ShowIbanInfoPopup(
            LinkedIbanLimitsData ibanData,
            int timeout = 30)
        {
            var model = new IbanInfoModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                IbanData = ibanData,
            };

            this.ShowMessageBox(typeof(IbanInfoPopup), model);
        }

        /// <summary>
        /// Both variables are removed before the JSON is parsed, so a bad payload is reported once
        /// and is not parsed again on the next pass.
        /// </summary>
        public bool TryShowIbanInfoPopup(IClienveldeNix variable, int timeout = 30)
        {
            if (!variable.TryGetVariable<string>("iban_limits_data", out string? json))
            {
                return false;
            }

            variable.Remove("iban_limits_data");
            variable.Remove("is_change_iban_process");
            
            try
            {
                // Empty JSON, JSON that deserializes to null, and a parse exception all end in the
                // same error box, and all return true.
                if (string.IsNullOrEmpty(json))
                {
                    this.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true,
                        unloadAction: async () => this.LoadDefaultPage());
                    return true;
                }
                var ibanData = JsonConvert.DeserializeObject<LinkedIbanLimitsData>(json);
                if (ibanData == null)
                {
                    this.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true,
                        unloadAction: async () => this.LoadDefaultPage());
                    return true;
                }
                this.ShowIbanInfoPopup(ibanData, timeout);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                this.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true,
                    unloadAction: async () => this.LoadDefaultPage());
            }

            return true;
        }
        
        public void ShowSelectLimitPopup(
            Func<Task> withoutVerification = null,
            Func<Task> withVerification = null,
            int timeout = 30)
        {
            var model = new SelectLimitModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                WithoutVerification = withoutVerification == null ? EventCallback.Empty : EventCallback.Factory.Create(this, withoutVerification),
                WithVerification = withVerification == null ? EventCallback.Empty : EventCallback.Factory.Create(this, withVerification),
            };

            this.ShowMessageBox(typeof(SelectLimitPopup), model);
        }

        /// <summary>
        /// need_choose_limits is left in place, so the limit popup opens again each time this is
        /// called until other code removes the variable.
        /// </summary>
        public bool TryShowChooseLimitsPopup(IClienveldeNix variable, int timeout = 30)
        {
            if (!variable.TryGetVariable<string>("need_choose_limits", out _))
            {
                return false;
            }

            try
            {
                this.ShowSelectLimitPopup(null, null, timeout);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                this.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true,
                    unloadAction: async () => this.LoadDefaultPage());
            }

            return true;
        }

        /// <summary>
        /// Only picks the base or overlay path. Each path prepares the timers before the popup
        /// service renders the component.
        /// </summary>
        public void ShowMessageBox<TModel>(Type componentType, TModel model, bool isOverlay, Dictionary<string, object> parameters = null, TimeSpan? timeout = null,
            bool? useAreYouHere = null, bool useActivityTracker = false)
            where TModel : IPopupModel
        {
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(componentType, model, parameters, timeout, useAreYouHere, useActivityTracker);
            }
            else
            {
                this.ShowMessageBox(componentType, model, parameters, timeout, useAreYouHere, useActivityTracker);
            }
        }
        
        /// <summary>
        /// BeforeShowPopup runs before ShowBase, so the page timer is already paused and the popup
        /// timer started when the component first renders.
        /// </summary>
        public void ShowMessageBox<TModel>(Type componentType, TModel model, Dictionary<string, object> parameters = null, TimeSpan? timeout = null,
            bool? useAreYouHere = null, bool useActivityTracker = false)
            where TModel : IPopupModel
        {
            BeforeShowPopup(model, timeout, useAreYouHere, useActivityTracker);
            _popupService.ShowBase(componentType, model, parameters);
        }

        /// <summary>
        /// Same order for overlays: BeforeShowPopupOverlay restarts the popup timer for the new top
        /// overlay and marks the model as an overlay.
        /// </summary>
        public void ShowMessageBoxOverlay<TModel>(Type componentType, TModel model, Dictionary<string, object> parameters = null, TimeSpan? timeout = null,
            bool? useAreYouHere = null, bool useActivityTracker = false)
            where TModel : IPopupModel
        {
            BeforeShowPopupOverlay(model, timeout, useAreYouHere, useActivityTracker);
            _popupService.ShowOverlay(componentType, model, parameters);
        }

        /// <summary>
        /// Closes every popup and resumes the page timer before opening the keyboard. Callbacks are
        /// bound to the current page unless a receiver is given, so they run in that component's
        /// context.
        /// </summary>
        public async Task ShowKeyboard(
            IInput input, 
            IClienveldeNix payment = null,
            string logoImageUrl = null, 
            Func<Task> onClose = null,
            Func<Task> onBack = null,
            Func<Task> onNext = null, 
            object receiver = null,
            Func<object, Task> nextCallback = null,
            GenericServiceItems genericServiceItems = null)
        {
            CloseDialogWindow();
            if (receiver == null)
            {
                receiver = CurrentPage;
            }

            await _popupKeyboardService.ShowKeyboard(
                input, 
                payment,
                logoImageUrl,
                EventCallback.Factory.Create(receiver, onClose),
                EventCallback.Factory.Create(receiver, onBack),
                EventCallback.Factory.Create(receiver, onNext), 
                EventCallback.Factory.Create<object>(receiver, nextCallback),
                genericServiceItems);
        }

        /// <summary>
        /// Same as above for callers that already hold EventCallbacks, which are passed through
        /// unchanged.
        /// </summary>
        public async Task ShowKeyboard(
            IInput input,
            IClienveldeNix? payment = null,
            string? logoImageUrl = null,
            EventCallback onClose = default,
            EventCallback onBack = default,
            EventCallback onNext = default,
            EventCallback<object?> nextCallback = default,
            GenericServiceItems? genericServiceItems = null)
        {
            CloseDialogWindow();
            await _popupKeyboardService.ShowKeyboard(
                input,
                payment,
                logoImageUrl,
                onClose,
                onBack,
                onNext,
                nextCallback,
                genericServiceItems);
        }

        /// <summary>
        /// Restarts whichever timer is running; the page timer is checked first. A null timeout
        /// falls back to the page's Timeout, or on the popup side is turned into a TimeSpan from
        /// timeout and PopupModel.Timeout by ToTimeSpanFromSeconds. If neither timer is active,
        /// nothing happens.
        /// </summary>
        public void StartTimer(int? timeout = null)
        {
            if (_pageTimeoutService.IsActive)
            {
                _pageTimeoutService.Start((timeout ?? CurrentPage.Timeout), 
                    true, CurrentPage.UseActivityTrackerAfterStop);
            }
            else if (_popupTimeoutService.IsActive)
            {
                _popupTimeoutService.Start(timeout.ToTimeSpanFromSeconds(PopupModel.Timeout), 
                    true, false);
            }
        }

        /// <summary>
        /// The display context is reset only when leaving a page other than the start or default
        /// page, so a timeout that fires on the home screen keeps its current display state.
        /// </summary>
        public void LoadDefaultPage()
        {
            if (!IsStartOrDefaultPage)
            {
                _clientServicesContext?.Value?.DisplayContext?.Reset();
            }
            this.LoadPage(DefaultPage);
        }

        public void NavigateBack() => _routerContext.NavigateBack(true);

        /// <summary>
        /// Both overloads go to the router context. The parameterless one always asks it to close
        /// dialog windows.
        /// </summary>
        public void NavigateBack(bool needCloseDialogWindow = true) => _routerContext.NavigateBack(needCloseDialogWindow);

        /// <summary>
        /// With two or more payments, invalid ones are removed first. An orders cart goes home, a
        /// cart with multi-service payments goes back, and if any payment was removed the
        /// multiple-services page reloads without a history entry. In every other case it goes back
        /// one page.
        /// </summary>
        public void ReturnFromService()
        {
            if (_clienveldeNixsContext.ClienveldeNixs.Count > 1)
            {
                var anyInvalid = _clienveldeNixsContext.RemoveInvalidPayments();
                var orders = ClienveldeNix.HasNotNullVariable("orders_products");
                var multyService = _clienveldeNixsContext.ClienveldeNixs.Any(s => s.PaymentSource.HasFlag(PaymentSource.MultyServicesCartServices));
                
                if (orders)
                {
                    LoadDefaultPage();
                    return;
                }
                
                if (multyService)
                {
                    NavigateBack();
                    return;
                }
                
                if (anyInvalid && !orders && !multyService)
                {
                    LoadMultipleServicesPage(false);
                    return;
                }
            }

            NavigateBack();
        }

        /// <summary>
        /// Pops history entries until one is found that is outside the Verification section and is
        /// not the current page. ChoosePaymentMethod is also skipped while a card reader value is
        /// set. The popped entries are gone from history, and the target is loaded without pushing
        /// the current page.
        /// </summary>
        public void GoToPreviousPageSkipVerification()
        {
            var (page, section) = _routerContext.PopPageFromHistory();
            
            // && binds tighter than ||, so the card reader check applies only together with the
            // ChoosePaymentMethod test.
            while (page != null && (section == "Verification" || page.EndsWith(CurrentPageStr) || 
                   !string.IsNullOrEmpty(ClienveldeNix.GetValueFor<string>("card_reader_value")) 
                   && page.EndsWith("MultiplyServices/ChoosePaymentMethod")))
            {
                (page, section) = _routerContext.PopPageFromHistory();
            }

            if (page != null)
            {
                this.LoadPage(page, false, false);
            }
        }

        public void GoToStartServicePageSkipVerification(IClienveldeNix payment)
        {
            var (page, section) = _routerContext.PopPageFromHistory();
            
            // Adds one more skip: the payment's own EntryPage. The result is the page before the
            // service started. If history runs out, page is null and nothing loads.
            while (page != null && (section == "Verification" || page.EndsWith(CurrentPageStr) || 
                                    !string.IsNullOrEmpty(payment.GetValueFor<string>("card_reader_value")) 
                                    && page.EndsWith("MultiplyServices/ChoosePaymentMethod") ||
                                    page.EndsWith(payment.EntryPage)))
            {
                (page, section) = _routerContext.PopPageFromHistory();
            }

            if (page != null)
            {
                this.LoadPage(page, false, false);
            }
        }

        /// <summary>
        /// If verification is still required, the method returns without navigating. Otherwise it
        /// makes sure a valid payment method is selected before the navigation router picks the
        /// next page.
        /// </summary>
        public async Task LoadPaymentReceivePageAsync()
        {
            if (await this.VerificationManager.CheckVerificationRequired())
            {
                return;
            }

            _clienveldeNixsContext.EnsureCorrecveldeNixMethod();
            await LoadNexveldeNixMethodPageAsync();
        }

        /// <summary>
        /// The router decides the next page from the current page's URL.
        /// </summary>
        public async Task LoadNexveldeNixMethodPageAsync() =>
            await _paymentMethodNavigationRouter.LoadNextPageAsync(CurrentPageStr);

        /// <summary>
        /// Applies the current payment to the full validation flow below.
        /// </summary>
        public void LoadValidationPage(bool clearContext = true, bool isBackProcess = false) => 
            this.LoadValidationPage(ClienveldeNix, clearContext, isBackProcess);

        /// <summary>
        /// familnyj_payment_amount is checked before familnyj_message. The page is added to history
        /// unless this is a back step.
        /// </summary>
        public bool LoadFamilnyjPageIfContains(bool isBackProcess = false)
        {
            if (ClienveldeNix.HasVariable("familnyj_payment_amount"))
            {
                LoadPage("MultiplyServices/FamilnyjBalanceValidationInfo", false, !isBackProcess);
                return true;
            }
            else if (ClienveldeNix.HasVariable("familnyj_message"))
            {
                LoadPage("MultiplyServices/FamilnyjValidationInfo", false, !isBackProcess);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses the next step after validation. Validation-variable handlers run first. If none
        /// applies, the context supplies a validation page, and if that is empty the flow falls
        /// through to the summary or receive page.
        /// </summary>
        public void LoadValidationPage(IClienveldeNix payment, bool clearContext = true, bool isBackProcess = false)
        {
            if (clearContext)
            {
                _clienveldeNixsContext.RemoveInvalidPayments();
            }
            
            // WaitTask blocks until the variable chain has finished. A true result means that
            // chain already opened a page or popup.
            if (LoadPageFromValidationVariables(payment).WaitTask())
            {
                return;
            }
            
            var page = _clienveldeNixsContext.GetValidationPage(payment, out var backBehavior);
            if (string.IsNullOrEmpty(page))
            {
                LoadSummaryOrReceivePaymentPage();
                return;
            }
            
            // A back behavior set by the context wins over isBackProcess. Null and false give a
            // history push; true gives none.
            LoadPage(page, false, !(backBehavior ?? isBackProcess));
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, returning true after it opens
        /// a page, keyboard or popup. Later checks run only on a later call, after the earlier
        /// requirement has been met.
        /// </summary>
        public async Task<bool> LoadPageFromValidationVariables(IClienveldeNix variable = null)
        {
            variable ??= ClienveldeNix;
            
            // The IBAN transfer pre-validator runs first and may load its own page.
            var paymentsLoaded = await _pageRouterPreValidator.Value.TryLoadIbanTranfersPage(variable);
            if (paymentsLoaded)
            {
                return true;
            }

            // This branch runs only while the payment context is not yet verified. The skip action
            // marks NeedLoadValidationPage on the payment.
            if (!_clienveldeNixsContext.IsVerified && variable.HasVariable("verification_required"))
            {
                Func<Task> skipAction = async () =>
                {
                    variable.Update("NeedLoadValidationPage", true);
                };
                
                VerificationManager.ShowMessageBoxAndLoadStartVerificationPage(skipAction).RunSync();
                
                return true;
            }
            
            // A required pay amount is handled by the pre-validator before any identity data is
            // requested.
            var validationLoaded = await _pageRouterPreValidator.Value.TryLoadNeedEnterPayAmount(variable);
            if (validationLoaded)
            {
                return true;
            }

            // Each date-of-birth flag is removed once its page has been requested, so the same
            // page is not opened again on the next pass.
            if (ClienveldeNix.HasVariable("date_of_birth_enter_required"))
            {
                await this.LoadDateOfBirthEnterPage();
                ClienveldeNix.Remove("date_of_birth_enter_required");
                return true;
            }

            if (ClienveldeNix.HasVariable("date_of_birth_recipient_enter_required"))
            {
                await this.LoadDateOfBirthRecipientEnterPage();
                ClienveldeNix.Remove("date_of_birth_recipient_enter_required");
                return true;
            }
            
            // The INN keyboard is not shown while the user is on the BNK IBAN entry page, or once
            // payer_inn is already set. Dialogs are closed first so the keyboard is not hidden
            // behind them.
            if (variable.HasVariable("payer_inn_enter_required") && !variable.Variables.HasVariable("payer_inn") && CurrentPageStr != "BNK/IbanEnterPage")
            {
                CloseDialogWindow(true);

                await this.KeyboardFactory.ShowPayerInnKeyboardAsync(CurrentPage, "payer_inn");
                variable.Remove("payer_inn_enter_required");
                return true;
            }
            
            // The passport popup opens until internal_passport appears. The
            // passport_enter_required flag itself is not removed here.
            if (variable.HasVariable("passport_enter_required") && !variable.HasVariable("internal_passport"))
            {
                CloseDialogWindow(true);
                ShowNeedToSharePassportPopup();
                return true;
            }
            
            // For an unconfirmed client this loads phone verification, clears the flag and records
            // IdentificationOfClientWithAnExceededLimit for the later steps.
            if (variable.HasVariable("client_identification_required") && !_clienveldeNixsContext.IsClientConfirmed)
            {
                LoadFinTelVerificationPage();
                ClienveldeNix.Remove("client_identification_required");
                variable.Update("IdentificationOfClientWithAnExceededLimit", "1");
                return true;
            }
            
            if (variable.HasVariable("need_enter_full_name") && !variable.HasVariable("payer_first_name"))
            {
                ShowEnterFullNamePopup();
                return true;
            }

            // The last check. The pre-validator may open its own confirmation of the recipient's
            // full name.
            bool needConfirmRecipientFullName =
                await _pageRouterPreValidator.Value.CheckIfNeedConfirmRecipientFullName();
            if (needConfirmRecipientFullName)
            {
                return true;
            }

            return false;
        }
        
        
        public void LoadSummaryOrReceivePaymentPage()
        {
            // Two or more payments, or a context already marked multi-service, go to the
            // multiple-services page unless it is already showing.
            if ((_clienveldeNixsContext.ClienveldeNixs.Count > 1 || _clienveldeNixsContext.IsMultiService) 
                && !CurrentPageStr.EndsWith("MultiplyServices/MultiplyServices"))
            {
                LoadMultipleServicesPage();
            }
            else if (_clienveldeNixsContext.CurrentItem.IsFixedPrice && _clienveldeNixsContext.CurrentItem.MinRequiredCash == 0)
            {
                // A fixed-price item that needs no cash is paid and closed straight away, and then
                // the final page opens for all payments. Both calls block until they finish.
                PaymentsReceiver.PayAndCloseCurrentItem(false);
                PaymentsReceiver.LoadFinalPageAsync(_clienveldeNixsContext.ClienveldeNixs).RunSync();
            }
            else
            {
                LoadPaymentReceivePageAsync().RunSync();
            }
        }

        /// <summary>
        /// Every navigation goes through this method. It may show the wait screen, fills in page
        /// params, closes windows when the same page is reloaded, and asks the router to navigate.
        /// </summary>
        public void LoadPage(string url, bool reloadPage = false, bool pushCurrentToHistory = true,
            IPageParams pageParams = null, bool needCloseDialogWindow = true, Func<Task> actionAfterLoad = null, 
            bool? forceLoad = null, bool? replaceHistoryEntry = null, string historyEntryState = null, bool showWaitWindow = false)
        {
            // The wait screen appears for the root url or when requested, unless that page is
            // already current and no reload was asked. For example, with current
            // /Search/SearchPage and url Search/SearchPage, EndsWith matches, so no wait screen is
            // shown.
            if (url == "/" || showWaitWindow)
            {
                if (reloadPage || CurrentPageStr?.EndsWith(url) != true)
                {
                    ShowWaitWindow();
                }
            }
            
            pageParams ??= new PageParams();
            // This writes to caller-supplied params as well. With showWaitWindow the flag is
            // false, so OnPageLoaded keeps the wait screen up.
            pageParams.NeedCloseDialogWindow = needCloseDialogWindow && !showWaitWindow;
            
            if (actionAfterLoad != null)
            {
                pageParams.ActionAfterLoad = actionAfterLoad;
            }
            
            // Navigating to the page already showing closes every window now, because the router
            // may not load it again.
            if (CurrentPageStr == "/" + url)
            {
                this.CloseAllWindows();
            }
                
            // A current page whose PushPageToHistory is false is never pushed, whatever the caller
            // asked.
            _routerContext.Navigate(url, reloadPage,
                pushCurrentToHistory && (Page?.PushPageToHistory ?? true),
                pageParams, forceLoad, replaceHistoryEntry, historyEntryState);
        }

        public void RemovePageFromHistory(string pageToRemove)
        {
            _routerContext.RemovePageFromHistory(pageToRemove);
        }

        public void LoadFinTelVerificationPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/PhoneEnter", false,
                pushCurrentToHistory);
        }

        public Task LoadDateOfBirthEnterPage(Func<Task> onNext = null, Func<Task> onBack = null,
            bool pushCurrentToHistory = true)
        {
            var pageParams = new PageParams()
            {
                OnNextAction = onNext, OnBackAction = onBack
            };

            this.LoadPage("Generic/DateOfBirthEnter", false,
                pushCurrentToHistory, pageParams);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the same page as LoadDateOfBirthEnterPage. The differences are the header uid
        /// override and the date_of_birth variable being set to the string date_of_birth_recipient
        /// before navigation.
        /// </summary>
        public Task LoadDateOfBirthRecipientEnterPage(Func<Task> onNext = null, Func<Task> onBack = null,
            bool pushCurrentToHistory = true)
        {
            var pageParams = new PageParams()
            {
                OnNextAction = onNext,
                OnBackAction = onBack
            };
            
            pageParams.OverrideUids.Add("green_header", new OverrideUid(3060));
            ClienveldeNix.Update("date_of_birth", "date_of_birth_recipient");

            this.LoadPage("Generic/DateOfBirthEnter", false,
                pushCurrentToHistory, pageParams);
            return Task.CompletedTask;
        }

        public void LoadUseIvrCodeEnterPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/IvrCodeEnter", false,
                pushCurrentToHistory);
        }

        public void LoadEnterLastDigitsOfCallingNumberPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/EnterLastDigitsOfCallingNumber", false,
                pushCurrentToHistory);
        }

        public void LoadFinTelNumberSmsConfirmAfterCallPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/SmsConfirmAfterCallCallingNumber", false,
                pushCurrentToHistory);
        }

        public void LoadCallYourselfEnterCodePage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/CallYourselfEnterCode", false,
                pushCurrentToHistory);
        }

        public void LoadMessengerSmsConfirmAfterCallPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("PhoneNumberVerification/MessengerSmsConfirmAfterCall",
                false,
                pushCurrentToHistory);
        }
        
        public void LoadPaymentInfoPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("InfoPages/PaymentInfo",
                false,
                pushCurrentToHistory);
        }

        public void LoadRefundSummaryPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("InfoPages/Refund/RefundSummary",
                false,
                pushCurrentToHistory);
        }

        /// <summary>
        /// The payment and verification result travel in typed page params rather than in payment
        /// variables.
        /// </summary>
        public void LoadPaymentInfoResultPage(IClienveldeNix clienveldeNix,
            VerificationCheckDataResult verification,
            bool pushCurrentToHistory = true)
        {
            var pageParams = new PaymentInfoResultPageParams()

            {
                Payment = clienveldeNix,
                Verification = verification
            };

            this.LoadPage("InfoPages/PaymentInfoResult",
                false,
                pushCurrentToHistory,
                pageParams);
        }
        
        public void LoadFullNameConfirmPage(bool pushCurrentToHistory = true)
        {
        }
        
        public void LoadFinalPaymentPage() => this.LoadPage("Summary/PaymentSummary");

        /// <summary>
        /// Wraps the list in a BindingList for the summary page params.
        /// </summary>
        public void LoadFinalPaymentPage(IList<IClienveldeNix> clienveldeNixs) => this.LoadFinalPaymentPage(new BindingList<IClienveldeNix>(clienveldeNixs));
        
        public void LoadFinalPaymentPage(BindingList<IClienveldeNix> clienveldeNixs)
        {
            var pageParameters = new PaymentSummaryPageParams()
            {
                Payments = clienveldeNixs
            };
            
            this.LoadPage("Summary/PaymentSummary", false, true, 
                pageParams: pageParameters);
        }

        public void LoadFinalErrorPaymentPage() => this.LoadPage("Summary/PaymentSummaryError");

        public void LoadCashDeskFinalPage(bool success)
        {
            this.LoadPage(success
                ? "CashDesk/Final/Success"
                : "CashDesk/Final/Error");
        }

        public void LoadCashDeskCancelledPage()
        {
            this.LoadPage("CashDesk/Final/Cancelled");
        }

        /// <summary>
        /// The amount page gets its callbacks, the null-input flag and an optional payment through
        /// its own params type.
        /// </summary>
        public void LoadEnterAmountPage(
            Func<Task> backAction = null, 
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null,
            bool allowNullInput = false,
            bool pushCurrentToHistory = true,
            bool reloadPage = false,
            IClienveldeNix clienveldeNix = null)
        {
            var pageParameters = new Components.Pages.AdditionalPages.EnterAmountPage.EnterAmountParams()
            {
                OnBackAction = backAction, OnMainMenuAction = mainMenuAction, OnNextAction = nextAction, AllowNullInput = allowNullInput, ClienveldeNix = clienveldeNix
            };

            this.LoadPage("AdditionalPages/EnterAmount", reloadPage,
                pushCurrentToHistory, pageParameters);
        }

        public void LoadOneServiceCashReceivePage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("Receive/OneService/Cash", false,
                pushCurrentToHistory);
        }

        public void LoadMultipleServicesCashReceivePage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("Receive/MultipleServices/Cash", false,
                pushCurrentToHistory);
        }

        public Task LoadSharePassportPage(PassportType passportType = PassportType.Passport,
            Func<Task> onNext = null, Func<Task> onBack = null,
            bool pushCurrentToHistory = true)
        {
            var pageParams = new SharePassportPageParams()
            {
                OnNextAction = onNext, OnBackAction = onBack, PassportType = passportType
            };

            this.LoadPage("PassportEnterRequired/SharePassportPage", false,
                pushCurrentToHistory, pageParams);
            return Task.CompletedTask;
        }

        public void LoadCartServiceSearchPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("Search/CartServiceSearch", false,
                pushCurrentToHistory);
        }

        public void LoadSerchPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("Search/SearchPage", false,
                pushCurrentToHistory);
        }

        /// <summary>
        /// Both select-value pages receive the data through BaseSelectValuePageParams. The Task
        /// return only fits the async interface; navigation has already been requested when it
        /// returns.
        /// </summary>
        public Task LoadCommunalSelectValuePage(SelectValuePageData selectValuePageData, bool pushCurrentToHistory = true)
        {
            var pageParams = new BaseSelectValuePageParams()
            {
                SelectValuePageData = selectValuePageData
            };
            
            this.LoadPage("Communal/SelectValuePage", false, pushCurrentToHistory, pageParams);
            return Task.CompletedTask;
        }

        public Task LoadCommunalSelectValueSearchPage(SelectValuePageData selectValuePageData, bool pushCurrentToHistory = true)
        {
            var pageParams = new BaseSelectValuePageParams()
            {
                SelectValuePageData = selectValuePageData
            };
            
            this.LoadPage("Communal/SelectValueSearchPage", false, pushCurrentToHistory, pageParams);
            return Task.CompletedTask;
        }

        public Task LoadCommunallItemsListPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("Communal/CommunalItemsList", false, 
                pushCurrentToHistory);
            return Task.CompletedTask;
        }

        public Task LoadCommunalEnterAmountPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true)
        {
            var pageParams = new Components.Pages.Communal.EnterAmount.EnterAmountParams
            {
                CommunalUtility = communalUtility
            };

            this.LoadPage("Communal/EnterAmountPage", false, 
                pushCurrentToHistory, pageParams);
            
            return Task.CompletedTask;
        }

        public Task LoadCommunalDetailsPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true)
        {
            var pageParams = new CommunalDetailsParams
            {
                CommunalUtility = communalUtility
            };

            this.LoadPage("Communal/CommunalDetailsPage", false, 
                pushCurrentToHistory, pageParams);
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// No timeout is set, so the model's default Timeout is used. The activity tracker is set
        /// on the model and also passed as an argument, because BeforeShowPopup overwrites the
        /// model value with the argument.
        /// </summary>
        public void ShowPeriodEnterPopup(CommunalInfo communalInfo, bool isOverlay = false)
        {
            var model = new PeriodEnterPopupModel()
            {
                CommunalInfo = communalInfo,
                UseActivityTracker = true
            };
            
            
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(PeriodEnterPopup), model, useActivityTracker: true);
            }
            else
            {
                this.ShowMessageBox(typeof(PeriodEnterPopup), model, useActivityTracker: true);
            }
        }

        public void ShowComnunalCommissionPopup(CommunalInfo communalInfo, bool isOverlay = false)
        {
            var model = new ComnunalCommissionPopupModel()
            {
                CommunalInfo = communalInfo
            };
            
            
            if (isOverlay)
            {
                this.ShowMessageBoxOverlay(typeof(ComnunalCommissionPopup), model);
            }
            else
            {
                this.ShowMessageBox(typeof(ComnunalCommissionPopup), model);
            }
        }

        public Task LoadCounterEditPage(CommunalUtility communalUtility, bool pushCurrentToHistory = true)
        {
            var pageParams = new CounterEditParams
            {
                CommunalUtility = communalUtility
            };

            this.LoadPage("Communal/CounterEditPage", false, 
                pushCurrentToHistory, pageParams);
            
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Setting IsMultiService first makes later calls to LoadSummaryOrReceivePaymentPage also
        /// go to this page. It always loads behind the wait screen.
        /// </summary>
        public void LoadMultipleServicesPage(bool pushCurrentToHistory = true)
        {
            this._clienveldeNixsContext.IsMultiService = true;
            this.LoadPage("MultiplyServices/MultiplyServices", 
                pushCurrentToHistory: pushCurrentToHistory, showWaitWindow: true);
        }

        public void LoadMultiplyServicesShowPage(bool pushCurrentToHistory = true)
        {
            this.LoadPage("MultiplyServices/MultiplyServicesShow",
                pushCurrentToHistory: pushCurrentToHistory);
        }

        public void LoadMiddlewareAccountEnterPage(
            Func<Task> backAction = null,
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null,
            bool pushCurrentToHistory = true, 
            bool reloadPage = false)
        {
            LoadMiddlewarePhoneEnterPage("MiddlewarePages/AccountEnter",
                backAction, nextAction, mainMenuAction, pushCurrentToHistory, reloadPage);
        }

        public void LoadMiddlewarePhoneEnterPage(
            Func<Task> backAction = null,
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null,
            bool pushCurrentToHistory = true, 
            bool reloadPage = false)
        {
            LoadMiddlewarePhoneEnterPage("MiddlewarePages/PhoneEnter",
                backAction, nextAction, mainMenuAction, pushCurrentToHistory, reloadPage);
        }

        /// <summary>
        /// Shared by the account, phone and full-name entry loaders. Only the url differs between
        /// them.
        /// </summary>
        public void LoadMiddlewarePhoneEnterPage(string url,
            Func<Task> backAction = null,
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null,
            bool pushCurrentToHistory = true, 
            bool reloadPage = false)
        {
            var pageParams = GetPageParams(backAction, nextAction, mainMenuAction);
            this.LoadPage(url,
                reloadPage,
                pushCurrentToHistory, pageParams);
        }

        public void MiddlewareEnterFullNamePage(
            Func<Task> backAction = null,
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null,
            bool pushCurrentToHistory = true, 
            bool reloadPage = false)
        {
            LoadMiddlewarePhoneEnterPage("Middleware/EnterFullNamePage",
                backAction, nextAction, mainMenuAction, pushCurrentToHistory, reloadPage);
        }

        public void ShowEnterFullNamePopup(Func<Task> onNextAction = null, Func<Task> onBackAction = null, int timeout = 45)
        {
            this._logger.LogInformation("Відображення вікна вибору вводу ПІБ.");
            var model = new EnterFullNameModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                OnClose = EventCallback.Factory.Create(this, onBackAction),
                OnOk = EventCallback.Factory.Create(this, onNextAction),
            };

            this.ShowMessageBox(typeof(EnterFullNamePopup), model);
        }

        public void ShowNeedToSharePassportPopup(Func<Task> onClose = null, int timeout = 45)
        {
            this._logger.LogInformation("Відображення вікна вибору вводу типу паспорта.");
            var model = new NeedToSharePassportModel()
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                OnClose = EventCallback.Factory.Create(this, onClose),
            };

            this.ShowMessageBox(typeof(NeedToSharePassportPopup), model);
        }

        /// <summary>
        /// Fills only the back, next and main-menu actions. Everything else keeps the PageParams
        /// defaults.
        /// </summary>
        private PageParams GetPageParams(
            Func<Task> backAction = null,
            Func<Task> nextAction = null,
            Func<Task> mainMenuAction = null)
        {
            var pageParams = new PageParams()
            {
                OnBackAction = backAction,
                OnMainMenuAction = mainMenuAction,
                OnNextAction = nextAction
            };
            return pageParams;
        }

        /// <summary>
        /// The validation window is shown before navigating. Because needCloseDialogWindow is true,
        /// OnPageLoaded hides it again once the page is up.
        /// </summary>
        public void LoadServiceMenuAuthorizationPage()
        {
            ShowValidationWindow();
            
            this.LoadPage("ServiceMenu/Authorization", false, true, null, true);
        }

        public void LoadServiceMenuMainPage()
        {
            this.LoadPage("ServiceMenu/Main", false, true, null, true);
        }

        public void LoadServiceMenuNewCertificatePage()
        {
            this.LoadPage("ServiceMenu/NewCertificate", false, true, null, true);
        }

        public void LoadServiceMenuCardRegistrationPage()
        {
            this.LoadPage("ServiceMenu/CardRegistration", false, true, null, true);
        }

        /// <summary>
        /// needCloseDialogWindow is false, so OnPageLoaded calls CloseAllWindows(false) and the
        /// validation window shown here stays visible over the new page.
        /// </summary>
        public void LoadChoosePaymentMethodPage(bool pushCurrentToHistory = true)
        {
            ShowValidationWindow();
            
            this.LoadPage("MultiplyServices/ChoosePaymentMethod", false, pushCurrentToHistory, null, false);
        }
        
        public void LoadIbanTransfersEnterTaxNumberPage()
        {
            this.LoadPage("IbanTransfers/EnterTaxNumber", false, true, null, true);
        }
        
        public void LoadIbanTransfersIbanEnterPage()
        {
            this.LoadPage("IbanTransfers/IbanEnter", false, true, null, true);
        }

        public void LoadIbanTransfersPhoneLinkPagePage()
        {
            this.LoadPage("IbanTransfers/PhoneLink", false, true, null, true);
        }

        public void LoadIbanTransfersSendTransferPage()
        {
            this.LoadPage("IbanTransfers/SendTransfer", false, true, null, true);
        }
        
        public Task LoadStartVerificationPage() => this.VerificationManager.StartVerificationAsync();

        public Task<bool> CheckVerificationRequired() => this.VerificationManager.CheckVerificationRequired();
        
        /// <summary>
        /// Nothing happens when the service menu main page is already open. A locked login shows
        /// the lock message as an error instead of the authorization page.
        /// </summary>
        public void ShowServiceMenu()
        {
            if (CurrentPageStr?.EndsWith(Galdelin.Kiosk.Controls.Consts.Pages.GetUrlStr("ServiceMenu/Main")) != true)
            {
                if (_authorizer.Value.IsLoginLocked())
                {
                    this.ShowInfoMessageBox(_authorizer.Value.LockedMessage, isErrorMessage: true);
                }
                else
                {
                    this.LoadPage("ServiceMenu/Authorization", false, true,
                        null, true, null, false);
                }
            }
        }

        public bool HandleValidationErrorCode()
        {
            return HandleValidationErrorCodeInternal();
        }
        
        /// <summary>
        /// Returns true only when error_code is present and maps to one of the popups below.
        /// </summary>
        private bool HandleValidationErrorCodeInternal()
        {
            bool result = true;
            if (ClienveldeNix.HasVariable("error_code"))
            {
                // PopValueFor removes error_code, so it is consumed even when the code is not
                // recognised and the method returns false.
                switch (ClienveldeNix.PopValueFor<long>("error_code"))
                {
                    case (long)ValidationErrorCode.WrongOtp:
                        this.ShowІncorrectСodePopup(2644, 2645);
                        break;
                    case (long)ValidationErrorCode.WrongOtpCall:
                        this.ShowІncorrectСodePopup(2646, 2647);
                        break;
                    case (long)ValidationErrorCode.OtpResendLimit:
                    case (long)ValidationErrorCode.OtpAttemptsLimit:
                        this.ShowOtpResendLimitPopup();
                        break;
                    // This code shows the recall limit popup only when force_enter_otp_code_ft is
                    // set, and clears that flag. Without the flag it falls back to the resend
                    // limit popup.
                    case (long)ValidationErrorCode.OtpCallLimit:
                    {
                        if(ClienveldeNix.HasNotNullVariable("force_enter_otp_code_ft"))
                        {
                            ShowOtpRecallLimitPopup();
                            ClienveldeNix.Remove("force_enter_otp_code_ft");
                        }
                        else
                        {
                            this.ShowOtpResendLimitPopup();
                        }

                        break;
                    }
                    default:
                        result = false;
                        break;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removes exactly the handlers added in the constructor.
        /// </summary>
        public void Dispose()
        {
            _pageTimeoutService.OnTimeout -= OnPageTimeout;
            _pageTimeoutService.OnHalfTimeout -= OnPageHalfTimeout;
            _pageTimeoutService.OnStart -= OnPageStartTimeout;
            _pageTimeoutService.OnStop -= OnPageStopTimeout;

            _popupTimeoutService.OnTimeout -= OnPopupTimeout;
            _popupTimeoutService.OnHalfTimeout -= OnPopupHalfTimeout;
            _popupTimeoutService.OnStart -= OnPopupStartTimeout;
            _popupTimeoutService.OnStop -= OnPopupStopTimeout;
            
            _areYouHereService.OnNewClient -= OnNewClient;
        }

        /// <summary>
        /// Explicit arguments override the model: the tracker flag always, the are-you-here flag
        /// only when given. The page timer is paused before the popup timer starts for timeout, or
        /// for the model's Timeout when timeout is null.
        /// </summary>
        private void BeforeShowPopup(IPopupModel model, TimeSpan? timeout = null, bool? useAreYouHere = null, bool useActivityTracker = false)
        {
            model.UseActivityTracker = useActivityTracker;
            if (useAreYouHere.HasValue)
            {
                model.UseAreYouHere = useAreYouHere.Value;
            }
            _pageTimeoutService.Pause();
            
            // Popups that need the validation window behind them set DoNotCloseValidationVindow;
            // for all other popups it is hidden here.
            if (!model.DoNotCloseValidationVindow)
            {
                CloseValidationWindowInternal();
            }
            _popupTimeoutService.StartPopup(timeout ?? model.Timeout, useAreYouHere ?? model.UseAreYouHere, useActivityTracker);
        }

        /// <summary>
        /// Stops the running popup timer first so that it times the new overlay. Marking IsOverlay
        /// makes CloseDialogWindow(model) later take the overlay branch.
        /// </summary>
        private void BeforeShowPopupOverlay(IPopupModel model, TimeSpan? timeout = null, bool? useAreYouHere = null, bool useActivityTracker = false)
        {
            _popupTimeoutService.Stop();
            model.IsOverlay = true;
            model.UseActivityTracker = useActivityTracker;
            if (useAreYouHere.HasValue)
            {
                model.UseAreYouHere = useAreYouHere.Value;
            }
            
            _pageTimeoutService.Pause();

            if (!model.DoNotCloseValidationVindow)
            {
                CloseValidationWindowInternal();
            }
            
            _popupTimeoutService.StartPopup(timeout ?? model.Timeout, useAreYouHere ?? model.UseAreYouHere, useActivityTracker);
        }

        /// <summary>
        /// Restarts the popup timer for whatever is now on top: the last remaining overlay's model,
        /// read from its envelope parameters, or else the base popup model. If neither exists, no
        /// timer is started here.
        /// </summary>
        private void AfterClosePopupOverlay()
        {
            _pageTimeoutService.Pause();
                
            var last = _popupService?.Overlays?.LastOrDefault();
            if (last is ComponentEnvelope ce &&
                ce.Parameters.TryGetValue("Model", out var obj) &&
                obj is IPopupModel m)
            {
                _popupTimeoutService.StartPopup(m.Timeout, m.UseAreYouHere, m.UseActivityTracker);
            }
            else if (PopupModel != null)
            {
                _popupTimeoutService.StartPopup(PopupModel.Timeout, PopupModel.UseAreYouHere, PopupModel.UseActivityTracker);
            }
        }

        /// <summary>
        /// A page Timeout of 0 turns the page timer off for that page.
        /// </summary>
        private void StartPageTimer(PageBase page = null)
        {
            page = page ?? CurrentPage;
            if (page == null || page.Timeout == 0)
            {
                return;
            }
                
            _pageTimeoutService.Start((page.Timeout), 
                true, page.UseActivityTrackerAfterStop);
        }

        /// <summary>
        /// Only pages that opt in get the prompt. It counts down the remaining half, so a 60-second
        /// page shows a 30-second prompt.
        /// </summary>
        private async Task OnPageHalfTimeout()
        {
            if (CurrentPage?.UseAreYouHere ?? false)
            {
                await _areYouHereService.ShowAsync(new StartTimerWindowArgs(CurrentPage.Timeout / 2));
            }
        }

        /// <summary>
        /// With no current page the default is true. The page returns false from OnTimeoutAsync
        /// when it handled the timeout itself and wants to stay.
        /// </summary>
        private async Task OnPageTimeout()
        {
            var notShowTimeout = CurrentPage?.OnTimeoutAsync()?? Task.FromResult(true);
            if(await notShowTimeout)
            {
                _logger.LogInformation("Вихід на головну по таймауту.");
                LoadDefaultPage();
            }
        }

        /// <summary>
        /// The prompt belongs to a single timing run, so both start and stop of the page timer hide
        /// it.
        /// </summary>
        private async Task OnPageStopTimeout()
        {
            await _areYouHereService.HideAsync();
        }

        private async Task OnPageStartTimeout()
        {
            await _areYouHereService.HideAsync();
        }

        /// <summary>
        /// The top popup and model are captured before anything closes, because closing changes
        /// what TopPopup returns.
        /// </summary>
        private async Task OnPopupTimeout()
        {
            var popup = TopPopup;
            var topModel = TopPopupModel;
            // With CloseAllPopupsOnTimeout, every popup's OnTimeout runs top-down on its own UI
            // context, and then everything closes and the page timer resumes.
            if (topModel?.CloseAllPopupsOnTimeout ?? false)
            {
                foreach (var env in _popupService?.AllPopupsTopDown)
                {
                    if (env.Item2.ComponentInstance is PopopComponent pk && pk != null)
                    {
                        await pk.InvokeOnUiAsync(pk.OnTimeout);
                    }
                }
                
                this.CloseDialogWindow();
            }
            else
            {
                if (popup != null)
                {
                    await popup.InvokeOnUiAsync(popup.OnTimeout);
                }
                // Otherwise only the top popup gets OnTimeout. Passing its model means an overlay
                // closes alone and the popup under it gets a fresh timer.
                CloseDialogWindow(topModel);
            }

            // Runs after the popups are closed, so the default page loads with no dialogs left
            // open.
            if(topModel?.RedirectToHomeOnTimeout??false)
            {
                this.LoadDefaultPage();
            }
        }

        /// <summary>
        /// Uses the top model's Timeout, truncated to whole seconds. A 45-second popup gives
        /// (int)22.5, a 22-second prompt.
        /// </summary>
        private async Task OnPopupHalfTimeout()
        {
            var model = TopPopupModel;
            if (model?.UseAreYouHere ?? false)
            {
                var seconds = model?.Timeout.TotalSeconds;
                if (seconds is not null)
                {
                    await _areYouHereService.ShowAsync(new StartTimerWindowArgs((int) (seconds / 2)));
                }
            }
        }

        /// <summary>
        /// Hides the prompt only when the top popup uses it. The start handler below does the same.
        /// </summary>
        private async Task OnPopupStopTimeout()
        {
            var model = TopPopupModel;
            if (model?.UseAreYouHere ?? false)
            {
                var seconds = model?.Timeout.TotalSeconds;
                if (seconds is not null)
                {
                    await _areYouHereService.HideAsync();
                }
            }
        }

        private async Task OnPopupStartTimeout()
        {
            var model = TopPopupModel;
            if (model?.UseAreYouHere ?? false)
            {
                var seconds = model?.Timeout.TotalSeconds;
                if (seconds is not null)
                {
                    await _areYouHereService.HideAsync();
                }
            }
        }

        /// <summary>
        /// Follows the same rule as the page timeout: the page may veto, and with no page the kiosk
        /// always returns to the default page.
        /// </summary>
        private async Task OnNewClient(NewClientArgs arg)
        {
            var notShowTimeout = CurrentPage?.OnNewClientAsync()?? Task.FromResult(true);
            if(await notShowTimeout)
            {
                _logger.LogInformation("Вихід на головну по кліку 'Новий Клієнт'");
                LoadDefaultPage();
            }
        }

        /// <summary>
        /// Validation events go to the current page. With no page, nothing is handled and the
        /// Task-returning methods report false.
        /// </summary>
        public Task ValidationChanged(ValidationStatus status, ValidationEventArgs args) =>
            CurrentPage?.ValidationChanged(status, args) ?? Task.CompletedTask;
        
        public Task<bool> ValidationComplete(ValidationEventArgs args) =>
            CurrentPage?.ValidationComplete(args) ?? Task.FromResult(false);
        
        /// <summary>
        /// Only Blazor pages are handled. The page gets the first chance, then a
        /// message_box_error_validation_message variable, then the generic failed message. Once on
        /// a Blazor page, the result is always true.
        /// </summary>
        public async Task<bool> ValidationFailed(ValidationEventArgs args)
        {
            if (_routerContext.IsBlazorPage)
            {
                bool processed = await (CurrentPage?.ValidationFailed(args) ?? Task.FromResult(false));
                if (processed)
                {
                     return true;
                }

                if (ClienveldeNix.HasVariable("message_box_error_validation_message"))
                {
                    var message = ClienveldeNix.Get("message_box_error_validation_message").ToString();
                    ShowInfoMessageBoxWithTryTranslate(message, isErrorMessage: true);
                    return true;
                }
                
                ShowValidationFailedMessage();
                return true;
            }
            
            return false;
        }
        
        public Task<bool> ValidationFinished(ValidationEventArgs args) =>
            CurrentPage?.ValidationFinished(args) ?? Task.FromResult(false);
        
        public Task<bool> PaymentsReceiverStateError() =>
            CurrentPage?.PaymentsReceiverStateError() ?? Task.FromResult(false);

        /// <summary>
        /// Only the router context state is reset. Popups and timers are left as they are.
        /// </summary>
        public async Task ResetStateAsync()
        {
            _logger.LogInformation("Resetting state.");
            _routerContext.ResetState();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set by each lifecycle hook, so it points at the last page that reported initialisation
        /// or loading.
        /// </summary>
        public PageBase CurrentPage { get; private set; }
        
        public IPage Page => this.CurrentPage; 
        
        public string CurrentPageStr => (_routerContext?.CurrentPage);
        
        public string PreviousPageStr => (_routerContext?.PreviousPage);

        public IPageParams PageParams => _routerContext?.PageParams;
        public string DefaultPage => _pageProvider.DefaultPage;
        public string StartPage => _pageProvider.StartPage;
        public string UiStartPage => _pageProvider.UiStartPage;
        /// <summary>
        /// A missing current URL counts as being on the start page, and likewise for the default
        /// check below.
        /// </summary>
        public bool IsStartPage => (CurrentPageStr?.EndsWith(StartPage)??true);

        /// <summary>
        /// Compared against UiStartPage, not DefaultPage.
        /// </summary>
        public bool IsDefaultPage => (CurrentPageStr?.EndsWith(UiStartPage)??true);

        public bool IsStartOrDefaultPage => IsStartPage || IsDefaultPage;
        public bool IsClearState => _routerContext.IsClearState;
        
        /// <summary>
        /// Always the current item of the payment context; it can change between two reads.
        /// </summary>
        private IClienveldeNix ClienveldeNix => _clienveldeNixsContext.CurrentItem;
        
        protected IPaymentsReceiver PaymentsReceiver => _paymentsReceiver.Value;
        
        protected IPaymentFinalizer PaymentFinalizer => _paymentFinalizer.Value;
        
        protected IAuthorizer Authorizer => _authorizer.Value;
        
        protected IPageRouterPreValidator PageRouterPreValidator => _pageRouterPreValidator.Value;
        
        protected IRequisitesValidator RequisitesValidator => _requisitesValidator.Value;
        
        protected IClientServicesContext ClientServicesContext => _clientServicesContext.Value;
        
        protected IMultiplyClientServicesContext MultiplyClientServicesContext => _multiplyClientServicesContext.Value;

        /// <summary>
        /// Each popup property reads the popup service on every access and is null when the popup
        /// is not a PopopComponent.
        /// </summary>
        public PopopComponent? Popup => _popupService?.Popup as PopopComponent;
        public PopopComponent? LastClosedPopup => _popupService?.LastClosedPopup as PopopComponent;
        public IPopupModel? PopupModel => _popupService?.Model;
        public PopopComponent? TopPopup => _popupService?.TopPopup as PopopComponent;
        public IPopupModel? TopPopupModel => _popupService?.TopModel;
        public bool IsValidationWindowVisible => _validationWindow.IsVisible;
    }
}
