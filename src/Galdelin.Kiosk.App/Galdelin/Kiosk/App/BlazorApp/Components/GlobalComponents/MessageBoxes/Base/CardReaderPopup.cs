/*
 * Base popup that listens to an NFC card reader while it is shown. The reader is opened and its
 * events attached on the first render, then detached and closed on disposal. A card event is
 * handled synchronously: on success the card is applied to the current payment through
 * NfcCardPaymentService, and the subclass hook CardReaderOnCardInserted then decides whether the
 * validation window closes. Busy and error results show info messages instead.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers;
using Interfaces.Device.Readers.Nfc;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.Base;

public class CardReaderPopup<TModel> : PopupBase<TModel> where TModel : BasePopupModel
{
    [Inject] public ICardTokenService CardTokenService { get; set; }
    [Inject] public INfcCardPaymentService NfcCardPaymentService { get; set; }
    [Inject] public SettingsManager SettingsManager { get; set; }
    [Inject] public IKioskPropertyProvider KioskPropertyProvider { get; set; }
    [Inject] public IDeviceSearchManager<INfcReader> CardReader { get; set; }
    [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; }
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;
    public Settings Settings => SettingsManager.Settings;
    /// <summary>
    /// True only when NFC use is enabled in settings and the reader's device reports that it was
    /// found.
    /// </summary>
    protected bool IsVisibleNfcBanner => Settings.DeviceSettings.UseNfcReader && CardReader?.Device?.IsFound == true;
    public bool SendCardExpirationDateViaNfcReader => KioskPropertyProvider.GetBool(KioskPropertyKeys.SendCardExpirationDateViaNfcReader, false);
    public bool NeedSkipCardPage { get; set; }

    protected override Task OnInitializedAsync()
    {
        return base.OnInitializedAsync();
    }

    protected override void OnFirstRender()
    {
        CardReaderSubscribe();
        base.OnFirstRender();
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
    /// Subclasses call this to reattach after the reader was closed or changed; it closes the
    /// reader and opens it again.
    /// </summary>
    protected void CardReaderRefresh()
    {
        CardReaderUnsubscribe();
        CardReaderSubscribe();
    }

    /// <summary>
    /// The default hook reports success and asks for the dialog window to be closed.
    /// </summary>
    protected virtual Task<SuccessProcessResult> CardReaderOnCardInserted(CardData cardData)
    {
        return Task.FromResult(new SuccessProcessResult(true));
    }


    protected virtual void DeviceOnCardRemoved(EventArgs e)
    {

    }

    protected virtual async Task ProcessCardInserted(object sender, CommandResult<CardData> e, Func<CardData, Task<SuccessProcessResult>> successCallback)
    {
        switch (e.Result)
        {
            case OperationResult.Ok:
                UIManager.ShowValidationWindow();

                // The card is applied before the subclass callback runs, so the callback sees a
                // payment that already holds the card.
                await NfcCardPaymentService.ApplyCardAsync(ClienveldeNix, e.Value);

                var successProcessResult = await successCallback(e.Value);
                if (successProcessResult.NeedCloseDialogWindow)
                {
                    UIManager.CloseValidationWindow();
                }

                break;
            case OperationResult.ProcessingError:
                // A busy reader and any other failure each show their own numbered info message
                // with timeOut 10. The failure case also logs the result and its description.
                UIManager.ShowInfoMessageBox(2076, timeout: 10);
                break;
            default:
                Logger.LogError($"{e.Result} {e.Description}");
                UIManager.ShowInfoMessageBox(2077, timeout: 10);
                break;
        }
    }

    private void CardReaderOnCardInsertedInternal(object sender, CommandResult<CardData> e)
    {
        try
        {
            // The device raises a plain event, so the async handling is awaited through RunSync.
            // Any exception is logged and the dialog window is closed, which keeps the exception
            // from escaping into the reader's event.
            ProcessCardInserted(sender, e, CardReaderOnCardInserted).RunSync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
            UIManager.CloseDialogWindow(true);
        }

    }

    private void DeviceOnCardRemovedInternal(object sender, EventArgs e)
    {

    }

    private void CardReaderSubscribe()
    {
        if (CardReader is null)
            return;

        // If the reader can't be opened, no handlers are attached.
        if (!CardReader.Open(false))
            return;

        // Removing each handler before adding it keeps it attached only once, even if subscribe
        // runs again, for example from CardReaderRefresh.
        CardReader.Device.CardInserted -= CardReaderOnCardInsertedInternal;
        CardReader.Device.CardInserted += CardReaderOnCardInsertedInternal;

        CardReader.Device.CardRemoved -= DeviceOnCardRemovedInternal;
        CardReader.Device.CardRemoved += DeviceOnCardRemovedInternal;
    }

    private void CardReaderUnsubscribe()
    {
        if (CardReader is null)
            return;

        CardReader.Device.CardInserted -= CardReaderOnCardInsertedInternal;
        CardReader.Device.CardRemoved -= DeviceOnCardRemovedInternal;
        CardReader.Close();
    }
}
