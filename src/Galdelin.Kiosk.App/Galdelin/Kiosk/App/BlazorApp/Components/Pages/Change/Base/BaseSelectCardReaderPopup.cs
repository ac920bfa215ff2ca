/*
 * Base class for change popups that accept a card from an NFC reader. On init it creates a default
 * payment into NewPayment. After the first render it opens the reader and attaches card handlers,
 * and disposal detaches them and closes the reader. When a card is read successfully, the
 * validation window is shown, the card is applied to NewPayment, and the subclass's
 * CardReaderOnCardInserted runs; the window is then closed if the result asks for it. Not-ready
 * and other reader results show info messages instead.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Base
{
    public class BaseSelectCardReaderPopup<TModel> : BaseSelectionPopup<TModel> where TModel : BasePopupModel
    {
        [Inject]
        public ICardTokenService CardTokenService { get; set; } = null!;

        [Inject]
        public INfcCardPaymentService NfcCardPaymentService { get; set; } = null!;

        [Inject]
        public SettingsConfig.SettingsManager SettingsManager { get; set; } = null!;

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; } = null!;

        /// <summary>
        /// Optional; when no reader manager is injected, subscribing and unsubscribing both return
        /// without doing anything.
        /// </summary>
        [Inject]
        public IDeviceSearchManager<INfcReader>? CardReader { get; set; }

        [Inject]
        public IRequisitesValidator RequisitesValidator { get; set; } = null!;

        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        public SettingsConfig.Settings Settings => SettingsManager.Settings;

        /// <summary>
        /// True only when the NFC reader is enabled in device settings and the device reports it
        /// was found. A missing device gives false.
        /// </summary>
        protected bool IsVisibleNfcBanner
        {
            get
            {
                if (Settings.DeviceSettings.UseNfcReader)
                    return CardReader?.Device?.IsFound ?? false;

                return false;
            }
        }

        /// <summary>
        /// false is passed as the default for the kiosk property.
        /// </summary>
        public bool SendCardExpirationDateViaNfcReader =>
            KioskPropertyProvider.GetBool(KioskPropertyKeys.SEND_CARD_EXPIRATION_DATE_VIA_NFC_READER, false);

        public bool NeedSkipCardPage { get; set; }

        protected IClienveldeNix? NewPayment { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // NewPayment must exist before any card event, because ProcessCardInserted applies the
            // card to it.
            var paymentResult = await PaymentFactory.CreateDefaultAsync(CancellationToken.None);
            NewPayment = paymentResult.Ok;
            await base.OnInitializedAsync();
        }

        protected override void OnFirstRender()
        {
            // Reader events are attached only once the page has rendered.
            CardReaderSubscribe();
            base.OnFirstRender();
        }

        public override void Dispose()
        {
            // Both dispose paths detach the handlers and close the reader.
            CardReaderUnsubscribe();
            base.Dispose();
        }

        public override ValueTask DisposeAsync()
        {
            CardReaderUnsubscribe();
            return base.DisposeAsync();
        }

        protected void CardReaderRefresh()
        {
            // Closing and reopening re-attaches the handlers to whatever device the manager holds
            // at that point.
            CardReaderUnsubscribe();
            CardReaderSubscribe();
        }

        protected virtual Task<SuccessProcessResult> CardReaderOnCardInserted(CardData cardData)
        {
            // The default returns a success result so ProcessCardInserted carries on as usual;
            // subclasses override it to use the card data.
            return Task.FromResult(new SuccessProcessResult(true));
        }

        protected virtual void DeviceOnCardRemoved(EventArgs e)
        {
        }

        protected virtual async Task ProcessCardInserted(object? sender, CommandResult<CardData> e, Func<CardData, Task<SuccessProcessResult>> successCallback)
        {
            switch (e.Result)
            {
                case OperationResult.Ok:
                    UIManager.ShowValidationWindow();
                    // The card is applied to the payment before the subclass callback sees it.
                    await NfcCardPaymentService.ApplyCardAsync(NewPayment!, e.Value!);
                    var processSucceed = await successCallback(e.Value!);
                    // The validation window stays open when the callback's result says not to
                    // close it.
                    if (processSucceed.NeedCloseDialogWindow)
                    {
                        UIManager.CloseValidationWindow();
                    }
                    break;

                case OperationResult.ProcessingError:
                    UIManager.ShowInfoMessageBox(2076);
                    break;

                default:
                    Logger.LogError($"{e.Result} {e.Description}");
                    UIManager.ShowInfoMessageBox(2077);
                    break;
            }
        }

        private void CardReaderOnCardInsertedInternal(object? sender, CommandResult<CardData> e)
        {
            try
            {
                // The async processing is run through RunSync from inside the synchronous device
                // event handler.
                ProcessCardInserted(sender, e, CardReaderOnCardInserted).RunSync();
            }
            catch (Exception ex)
            {
                // Any failure, including one from ApplyCardAsync or the subclass callback, is
                // logged and the dialog window is closed.
                Logger.LogError(ex, ex.Message);
                UIManager.CloseDialogWindow();
            }
        }

        private void DeviceOnCardRemovedInternal(object? sender, EventArgs e)
        {
        }

        private void CardReaderSubscribe()
        {
            if (CardReader == null)
            {
                return;
            }

            // When the reader cannot be opened, no handlers are attached.
            if (!CardReader.Open(false))
            {
                return;
            }
            // Removing each handler before adding it keeps a single subscription even if
            // subscribing runs more than once.
            CardReader.Device!.CardInserted -= CardReaderOnCardInsertedInternal;
            CardReader.Device!.CardInserted += CardReaderOnCardInsertedInternal;

            CardReader.Device!.CardRemoved -= DeviceOnCardRemovedInternal;
            CardReader.Device!.CardRemoved += DeviceOnCardRemovedInternal;
        }

        private void CardReaderUnsubscribe()
        {
            if (CardReader == null)
            {
                return;
            }

            // The device may be absent, for example if opening failed; Close is still called in
            // that case.
            if (CardReader.Device != null)
            {
                CardReader.Device.CardInserted -= CardReaderOnCardInsertedInternal;
                CardReader.Device.CardRemoved -= DeviceOnCardRemovedInternal;
            }

            CardReader.Close();
        }
    }
}
