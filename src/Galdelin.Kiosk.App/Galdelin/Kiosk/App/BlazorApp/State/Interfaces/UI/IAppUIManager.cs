/*
 * Controls the kiosk screen: which page and popup are current, which dialogs, keyboards, QR and
 * selection popups appear, and which page follows from validation results or a finished cash desk
 * payment. Pages report their lifecycle through the OnPage hooks, each taking the PageBase
 * instance, with initialization offered in both synchronous and asynchronous forms. Most popup
 * helpers take an int timeout with its own default, such as 20 for QR links, 60 for selection and
 * search popups and 200 for the Diia QR popups, while ShowMessageBox takes an optional TimeSpan
 * instead. The interface also extends INotifyPropertyChanged and IDisposable, so consumers can
 * subscribe to property changes and the instance can be disposed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.GenericPageProperties;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI
{
    /// <summary>
    /// Manage Main Layout (show hide ui element, delegate calqback to taksbar etc)
    /// </summary>
    public interface IAppUIManager : IUIManager, IPageNotification, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Component for the current view
        /// </summary>
        public PageBase? CurrentPage { get; }

        /// <summary>
        /// Component for the current popup message
        /// </summary>
        public PopopComponent? Popup { get; }

        /// <summary>
        /// Close a popup or custom dialog window and optionally the current keyboard
        /// </summary>
        /// <param name="model">Model of the popup or dialog to close</param>
        /// <param name="closeKeyboard">Whether to also close the current keyboard</param>
        void CloseDialogWindow(IPopupModel model, bool closeKeyboard = true);

        /// <summary>
        /// Load cash desk final page with either sucess or error state
        /// </summary>
        void LoadCashDeskFinalPage(bool success);

        /// <summary>
        /// Load cash desk final page with the canceled state
        /// </summary>
        void LoadCashDeskCancelledPage();

        /// <summary>
        /// Handle error codes from PaymnetChecks.Validation and show specific component if they exist
        /// </summary>
        /// <returns>Returns true if handled, otherwise, false</returns>
        bool HandleValidationErrorCode();

        /// <summary>
        /// Load a specific page from PaymnetChecks.Validation 
        /// </summary>
        /// <returns>Returns true if handled, otherwise false</returns>
        Task<bool> LoadPageFromValidationVariables(IClienveldeNix? variable = null);

        /// <summary>
        /// Show page to enter passport or ipn
        /// </summary>
        Task LoadSharePassportPage(PassportType passportType = PassportType.Passport, Func<Task>? onNext = null, Func<Task>? onBack = null, bool pushCurrentToHistory = true);


        /// <summary>
        /// Handler on page initialized
        /// </summary>
        void OnPageInitialized(PageBase page);
        /// <summary>
        /// Handler on page initialized
        /// </summary>
        Task OnPageInitializedAsync(PageBase page);

        /// <summary>
        /// Handler on page load
        /// </summary>
        Task OnPageLoaded(PageBase page);

        /// <summary>
        /// Handler on page preload
        /// </summary>
        Task OnPagePreLoaded(PageBase page);

        /// <summary>
        /// Reset the UIManager state
        /// </summary>
        /// <returns>Task</returns>
        Task ResetStateAsync();

        /// <summary>
        /// Show popup with select options loaded dynamic from itemsource with dynamic widths
        /// </summary>
        void ShowSelectLiveValuePopup(ISelectValue selectInput, Func<KeyValueEventArgs, Task>? valueSelected = null,
            int timeout = 60);

        /// <summary>
        /// Show popup qr code for diia from physic page
        /// </summary>
        void ShowDiiaQrInTwoStepPopup(VerificationMethodModel method, int timeout = 200);

        /// <summary>
        /// Show popup qr code for diia from session page
        /// </summary>
        void ShowDiiaQrPopup(VerificationMethodModel method, int timeout = 200);

        /// <summary>
        /// Show popup qr code for diia to sign package
        /// </summary>
        void ShowDiiaQrSignPopup(VerificationMethodModel method, int timeout = 200);

        /// <summary>
        /// Show popup with one trait keyboard
        /// </summary>
        /// <param name="input">input</param>
        /// <param name="payment">payment</param>
        /// <returns>Task</returns>
        Task ShowKeyboard(IInput input, IClienveldeNix payment = null, string logoImageUrl = null, 
            EventCallback onClose = default,
            EventCallback onBack = default,
            EventCallback onNext = default,
            EventCallback<object> nextCallback = default,
            GenericServiceItems genericServiceItems = null);

        /// <summary>
        /// Shows a popup whose component type is chosen at run time, paired with a model that the
        /// generic constraint forces to implement IPopupModel, so the model always carries the
        /// overlay, activity tracking, timeout and close settings. The optional dictionary passes
        /// component parameters by name. The timeout and useAreYouHere parameters are nullable, so
        /// a call can leave them unset, whereas useActivityTracker is a plain bool that defaults to
        /// false. The model exposes its own Timeout as well, so callers see two places where a
        /// timeout can come from.
        /// </summary>
        void ShowMessageBox<TModel>(
            Type componentType,
            TModel model,
            Dictionary<string, object>? parameters = null,
            TimeSpan? timeout = null,
            bool? useAreYouHere = null,
            bool useActivityTracker = false)
            where TModel : IPopupModel;

        /// <summary>
        /// Show popup with qr code to scan
        /// </summary>
        void ShowQRLinkPopup(LinkFragment link, int timeout = 20);

        /// <summary>
        /// Show popup with qr code to scan in a overlay
        /// </summary>
        void ShowQRLinkPopupOverlay(LinkFragment link, int timeout = 20);

        /// <summary>
        /// Show popup with qr code to scan
        /// </summary>
        void ShowServiceQrPopup(
            int timeout = 30);

        /// <summary>
        /// Show popup advertesment with specific header and message depens on place
        /// </summary>
        bool ShowAdvertisementPopup(
            AdPlace adPlace = AdPlace.CashDeskFinalGenericRecurrent_5,
            int timeout = 60,
            int? serviceId = null);

        /// <summary>
        /// Load page by name dynamically
        /// </summary>
        bool LoadPopupPage(string page);

        /// <summary>
        /// Show select doc type popup component
        /// </summary>
        void ShowSelectDiiaSharingDocumentTypePopup(VerificationMethodModel method, int timeout = 40);

        /// <summary>
        /// Show popup with ajax find selection
        /// </summary>
        void ShowSearchLiveValuePopup(
            ISelectValue selectInput,
            Func<KeyValueEventArgs, Task>? valueSelected = null,
            int timeout = 60);
    }
}
