/*
 * A base page that listens to the contactless card reader while it is shown, applies a read card
 * to the current payment and then hands the card to a virtual callback. It subscribes on first
 * render and unsubscribes on unload and on both dispose paths. Card events run one at a time under
 * a semaphore and are dropped while the payments receiver is in a blocked state. For each accepted
 * event, the pre-hook runs first and then ProcessCardInserted. When a derived page opts in, it can
 * also show a timed popup the first time the page becomes ready.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.PR;
using SettingsConfig;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base
{
    public class CardReaderPage : PageBase
    {
        /// <summary>
        /// Intended maximum value of popup timeout in seconds (our payment process timeout)
        /// </summary>
        private const int NfcPopupTimeout = 15;

        /// <summary>
        /// Holds one slot, so only one card event is processed at a time. Because it is taken with
        /// Wait(0), a second event that arrives during processing is dropped, not queued.
        /// </summary>
        private readonly SemaphoreSlim _cardProcessingSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Payments receiver states in which card events are ignored. At present this is only the
        /// state in which a payment is already running.
        /// </summary>
        private readonly HashSet<PrState> BlockedNfcReadPrStates =
        [
            /// <summary>
            /// Запущен процесс платежа (выполняется)
            /// </summary>
            PrState.PrStateStarted,
        ];

        [Inject]
        public ICardTokenService CardTokenService { get; set; }

        [Inject]
        public INfcCardPaymentService NfcCardPaymentService { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        [Inject]
        public IDeviceSearchManager<INfcReader> CardReader { get; set; }

        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; }

        public Settings Settings => SettingsManager.Settings;

        /// <summary>
        /// False when the reader setting is off, and also when CardReader or its Device is null,
        /// because the null-conditional chain falls back to false.
        /// </summary>
        protected bool IsVisibleNfcBanner
        {
            get
            {
                if (Settings.DeviceSettings.UseNfcReader)
                {
                    return CardReader?.Device?.IsFound ?? false;
                }

                return false;
            }
        }

        public bool SendCardExpirationDateViaNfcReader => KioskPropertyProvider.GetBool(KioskPropertyKeys.SendCardExpirationDateViaNfcReader);

        public bool SendTokenRequestor => KioskPropertyProvider.GetBool(KioskPropertyKeys.SendTokenRequestor);

        /// <summary>
        /// Read from ServiceDictionary on init and defaults to true when the parameter is absent.
        /// </summary>
        public bool NeedSkipCardPage { get; set; }

        protected virtual bool ShowNfcPopup => false;

        /// <summary>
        /// True - suppress nfc popup show
        /// </summary>
        protected virtual bool SuppressNfcPopup => false;

        protected override async Task OnPageReadyAsync()
        {
            await base.OnPageReadyAsync();

            // The popup needs all of these at once: the derived page opts in, no pre-info was
            // shown on load, this is the first visit, the banner is visible, the popup is not
            // suppressed, and "EnableNfcPopup" is not switched off (it defaults to true).
            if (ShowNfcPopup && !PreInfoShownOnLoad &&
                IsFirstVisit && IsVisibleNfcBanner && !SuppressNfcPopup &&
                ServiceDictionary.GetValue("EnableNfcPopup", true))
            {
                UIManager.ShowFillInYourCardNumberQuicklyPopup(NfcPopupTimeout);
            }
        }

        protected override Task OnInitializedAsync()
        {
            NeedSkipCardPage = ServiceDictionary.GetValue(
                "SkipPageWhenReadingViaNFC",
                true);
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Subscribing only after the first render means a page that never renders never opens the
        /// reader.
        /// </summary>
        protected override void OnFirstRender()
        {
            CardReaderSubscribe();
            base.OnFirstRender();
        }

        /// <summary>
        /// Unsubscribe runs on unload and on each dispose path. Removing an event handler that is
        /// not attached does nothing, so repeated calls do not fail on the handlers.
        /// </summary>
        public override void OnUnloaded()
        {
            CardReaderUnsubscribe();
            base.OnUnloaded();
        }

        public override void Dispose()
        {
            CardReaderUnsubscribe();
            base.Dispose();
        }

        public override ValueTask DisposeAsync()
        {
            CardReaderUnsubscribe();
            return base.DisposeAsync();
        }

        /// <summary>
        /// Closes and reopens the reader, with fresh handlers attached.
        /// </summary>
        protected void CardReaderRefresh()
        {
            CardReaderUnsubscribe();
            CardReaderSubscribe();
        }

        protected virtual Task BeforeCardReaderOnCardInserted(CommandResult<CardData> e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The default result asks for the dialog window to be closed, so the validation window
        /// shown during processing is closed.
        /// </summary>
        protected virtual Task<SuccessProcessResult> CardReaderOnCardInserted(CardData cardData)
        {
            return Task.FromResult(new SuccessProcessResult());
        }

        protected virtual void DeviceOnCardRemoved(EventArgs e)
        {
        }

        /// <summary>
        /// On Success it shows the validation window, applies the card to ClienveldeNix, runs the
        /// callback, and then closes the dialog if the result asks for it. A processing error shows one message.
        /// Any other result is logged with its description and shows a different message.
        /// </summary>
        protected async Task ProcessCardInserted(object sender, CommandResult<CardData> e, Func<CardData, Task<SuccessProcessResult>> successCallback)
        {
            switch (e.Result)
            {
                case global::Interfaces.OperationResult.Ok:
                    UIManager.ShowValidationWindow();
                    var card = e.Value;
                    await NfcCardPaymentService.ApplyCardAsync(ClienveldeNix, card);
                    SuccessProcessResult result = await successCallback(card);

                    if (result.NeedCloseDialogWindow)
                    {
                        UIManager.CloseDialogWindow();
                    }

                    break;
                case global::Interfaces.OperationResult.ProcessingError:
                    UIManager.ShowInfoMessageBox(2076); //"Результат обробки карти відсутній"
                    break;
                default:
                    Logger.LogError($"{e.Result} {e.Description}");
                    UIManager.ShowInfoMessageBox(2077); //"Не вдалось виконати операцію"
                    break;
            }
        }

        /// <summary>
        /// Attached to the reader's CardInserted event. The early returns still pass through
        /// finally, so the semaphore slot is always released.
        /// </summary>
        private void CardReaderOnCardInsertedInternal(object sender, CommandResult<CardData> e)
        {
            if (!_cardProcessingSemaphore.Wait(0))
            {
                Logger.LogWarning("Card processing already in progress. Ignoring new card event.");
                return;
            }

            try
            {
                if (BlockedNfcReadPrStates.Contains(PaymentsReceiver.State))
                {
                    Logger.LogWarning(
                        $"Card processing is blocked due to current PR state: {PaymentsReceiver.State}. Ignoring card event.");
                    return;
                }

                // The pre-hook always runs before the card is applied. Its own exceptions are
                // logged inside BeforeCardReaderOnCardInsertedSafe and do not stop processing.
                BeforeCardReaderOnCardInsertedSafe(e).WaitTask();
                ProcessCardInserted(sender, e, CardReaderOnCardInserted).RunSync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                // Closing the dialog here keeps a validation window from staying open after
                // processing fails.
                UIManager.CloseDialogWindow();
            }
            finally
            {
                _cardProcessingSemaphore.Release();
            }
        }

        private void DeviceOnCardRemovedInternal(object sender, EventArgs e)
        {
        }

        private void CardReaderSubscribe()
        {
            if (CardReader == null)
            {
                return;
            }

            // If the reader cannot be opened, no handlers are attached and card events never reach
            // this page.
            if (!CardReader.Open())
            {
                return;
            }

            // Removing each handler before adding it keeps one attachment even if subscribe runs
            // twice without an unsubscribe in between.
            CardReader.Device.CardInserted -= CardReaderOnCardInsertedInternal;
            CardReader.Device.CardInserted += CardReaderOnCardInsertedInternal;

            CardReader.Device.CardRemoved -= DeviceOnCardRemovedInternal;
            CardReader.Device.CardRemoved += DeviceOnCardRemovedInternal;
        }

        private void CardReaderUnsubscribe()
        {
            if (CardReader == null)
            {
                return;
            }

            CardReader.Device.CardInserted -= CardReaderOnCardInsertedInternal;
            CardReader.Device.CardRemoved -= DeviceOnCardRemovedInternal;

            CardReader.Close();
        }

        /// <summary>
        /// Logs and swallows any exception from the overridable pre-hook, so one faulty override
        /// cannot prevent the card from being processed.
        /// </summary>
        private async Task BeforeCardReaderOnCardInsertedSafe(CommandResult<CardData> e)
        {
            try
            {
                await BeforeCardReaderOnCardInserted(e);
            }
            catch (Exception e1)
            {
                Logger.LogError(e1, e1.Message);
            }
        }
    }

    /// <summary>
    /// Returned by the success callback. It defaults to asking for the dialog window to be closed,
    /// and passing false keeps the window open.
    /// </summary>
    public class SuccessProcessResult
    {
        public SuccessProcessResult(bool needCloseDialogWindow = true)
        {
            NeedCloseDialogWindow = needCloseDialogWindow;
        }

        public bool NeedCloseDialogWindow { get; set; }
    }
}
