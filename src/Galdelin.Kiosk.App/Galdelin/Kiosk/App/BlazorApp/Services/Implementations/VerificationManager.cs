/*
 * Coordinates the start of customer verification on the kiosk. Entry points (a flag check, a
 * consent dialog or a direct call) end in LoadStartVerificationPage, which records the current
 * page, pauses cash intake when needed and calls StartVerificationAsync. StartVerificationAsync
 * fetches limits on a background task and shows either the method chooser or a failure message.
 * Once the customer picks a method, its name selects one of three QR popups, or a document-type
 * popup when the method lists document types. All shared state is read from the client payments
 * context, and all output goes to the UI manager.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Interfaces;
using Interfaces.Languages;
using Interfaces.UI;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations
{
    /// <summary>
    /// Every collaborator arrives through the primary constructor and is kept in an init-only
    /// property, so it can be swapped only while the object is being initialised.
    /// </summary>
    public class VerificationManager(ILogger<VerificationManager> logger, IAppUIManager uIManager, IClienveldeNixsContext clienveldeNixsContext, IPaymentsReceiver paymentsReceiver, IVerificationProcess verificationProcess, ILanguageContext languageContext) : IVerificationManager
    {
        protected ILogger<VerificationManager> Logger { get; init; } = logger;
        public IAppUIManager UIManager { get; init; } = uIManager;
        public IClienveldeNixsContext ClienveldeNixsContext { get; init; } = clienveldeNixsContext;
        public IPaymentsReceiver PaymentsReceiver { get; init; } = paymentsReceiver;
        public IVerificationProcess VerificationProcess { get; init; } = verificationProcess;
        public ILanguageContext LanguageContext { get; init; } = languageContext;

        /// <summary>
        /// Expression-bodied, so each access reads the context's CurrentItem again rather than
        /// keeping a copy taken at construction.
        /// </summary>
        public IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        /// <summary>
        /// Returns as soon as the limits check is queued; every popup or message about the outcome
        /// is shown later from the background task.
        /// </summary>
        public async Task StartVerificationAsync(IEnumerable<IClienveldeNix> clientServices = null, CancellationToken token = default)
        {
            try
            {
                Logger.LogInformation("Запуск верифікації...");
                // A null argument means "verify every payment in the context", so
                // LoadStartVerificationPage can pass null straight through.
                clientServices = clientServices ?? ClienveldeNixsContext.ClienveldeNixs;
                UIManager.ShowWaitWindow(1512);
                // The task is discarded, so callers cannot await the result; the token only stops
                // the task if it is cancelled before the task starts running.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        KioskApiResult<VerificationCheckDataResult> result = await VerificationProcess.GetLimitsAsync(clientServices);
                        if (!result.Error)
                        {
                            bool isVerificationAllowed = VerificationProcess.HandleIsVerificationAllowed(result);
                            // The chooser opens only when the process allows verification and the
                            // response lists at least one method; allowed-but-empty falls through
                            // to the message branch.
                            if (isVerificationAllowed && result.Data.VerificationMethods.Any())
                            {
                                UIManager.ShowChooseVerificationMethodPopup(20);
                            }
                            else
                            {
                                // A server-supplied message wins over the generic validation
                                // failure, and the null-conditional chain keeps a missing Data
                                // object on the generic path.
                                if (!string.IsNullOrEmpty(result?.Data?.ErrorMessage))
                                {
                                    UIManager.ShowInfoMessageBoxWithTryTranslate(result.Data.ErrorMessage, 30, true, false);
                                }
                                else
                                {
                                    UIManager.ShowValidationFailedMessage();
                                }
                            }
                        }
                        else
                        {
                            // API errors are logged with status and message, but the customer sees
                            // the same fixed message as for an exception.
                            Logger.LogError($"Response => {result.ErrorInfo.StatusCode} - {result.ErrorInfo.Message}");
                            UIManager.ShowInfoMessageBox(2150, 10, true, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches anything thrown by the limits call, the allowance check or the
                        // UI inside the background task, which would otherwise go unobserved.
                        Logger.LogError(ex, ex.Message);
                        UIManager.ShowInfoMessageBox(2150, 10, true, false);
                    }
                }, token);
            }
            catch (Exception ex)
            {
                // Reached only for failures before the task is queued, such as from
                // ShowWaitWindow.
                Logger.LogError(ex, ex.Message);
                UIManager.ShowInfoMessageBox(2150, 10, true, false);
            }
        }

        /// <summary>
        /// Returns true only when it actually started verification, meaning the context allows it
        /// and the global variables contain "verification_required"; otherwise nothing is shown and
        /// it returns false.
        /// </summary>
        public async Task<bool> CheckVerificationRequired(CancellationToken token = default)
        {
            var listGv = ClienveldeNixsContext.GlobalVariables;
            if (ClienveldeNixsContext.CanBeVerified && listGv.HasVariable("verification_required"))
            {
                await LoadStartVerificationPage(null, token);
                return true;
            }
            return false;
        }

        public async Task LoadStartVerificationPage(ICollection<IClienveldeNix> clienveldeNixs = null, CancellationToken token = default)
        {
            // Returns silently when the context forbids verification, so callers cannot tell
            // whether anything happened.
            if (!ClienveldeNixsContext.CanBeVerified)
                return;

            // Stores the current page string on the current payment under
            // "Verification.InitialPage" before cash intake is touched.
            ClienveldeNix.Update("Verification.InitialPage", UIManager.CurrentPageStr);

            var currentDenomination = PaymentsReceiver.CurrentDenomination;
            // Pauses intake when the note being inserted is over the remaining cash limit or any
            // cash is already paid; for example, a 1000 note against MaxPossibleCash 500 pauses,
            // and so does PaidCash 0.01 with any note.
            if (currentDenomination > ClienveldeNixsContext.MaxPossibleCash || ClienveldeNixsContext.PaidCash > 0m)
            {
                // The payment context is paused before the receiver, and the receiver pause is
                // awaited so no note is accepted while limits are checked.
                ClienveldeNixsContext.PausePayment();
                await PaymentsReceiver.PauseReceiveAsync();
            }

            await StartVerificationAsync(clienveldeNixs, token);
        }

        public async Task ShowMessageBoxAndLoadStartVerificationPage(Func<Task> okAction = null, Func<Task> rejectAction = null)
        {
            // The accept callback runs okAction before opening verification; the reject callback
            // runs rejectAction before leaving the service. Null actions are passed to
            // InvokeNullable rather than checked here.
            UIManager.ShowDialogWindowMessageBox(2840, 30, false, false,
                async () =>
                {
                    Logger.LogInformation("Клієнт погодився пройти верифікацію, відкриваємо вікно верифікації...");
                    await okAction.InvokeNullable();
                    await LoadStartVerificationPage();
                },
                async () =>
                {
                    Logger.LogInformation("Клієнт відмовився пройти верифікацію, виходимо з сервісу...");
                    await rejectAction.InvokeNullable();
                    UIManager.ReturnFromService();
                },
                null, null, null, true
                );
        }

        public async Task<bool> LoadVerificationPage(VerificationMethodModel verificationMethod)
        {
            // A null model yields a null name and falls to default, so the caller gets false
            // instead of an exception.
            switch (verificationMethod?.VerificationMethodName)
            {
                case "DiiaQr":
                    UIManager.ShowDiiaQrPopup(verificationMethod, 200);
                    return true;
                case "DiiaQrSign":
                    UIManager.ShowDiiaQrSignPopup(verificationMethod, 200);
                    return true;
                case "DiiaQrInTwoStep":
                    UIManager.ShowDiiaQrInTwoStepPopup(verificationMethod, 200);
                    return true;
                default:
                    return false;
            }
        }

        public async Task LoadVerificationPageOrDefault(VerificationMethodModel verificationMethod)
        {
            // An unknown method name is logged with its type id and translated header, and the
            // customer then sees an info message.
            bool result = await LoadVerificationPage(verificationMethod);
            if (result)
                return;
            string message = "Вибраний тип верифікації не підтримується";
            Logger.LogWarning($"{message} VerificationTypeId: {verificationMethod.VerificationTypeId}, Name:{LanguageContext.Translate(verificationMethod.TextHeader)}.");
            UIManager.ShowInfoMessageBox(message, 10, true, false);
        }

        public async Task<bool> LoadSelectDocTypeVerificationPage(VerificationMethodModel verificationMethod)
        {
            // Returns true only when the method lists at least one document type; a null method or
            // a null or empty list returns false without showing anything.
            if (verificationMethod?.AvaliableVerificationDocumentTypes?.Any() == true)
            {
                UIManager.ShowSelectDiiaSharingDocumentTypePopup(verificationMethod, 180);
                return true;
            }
            return false;
        }
    }
}
