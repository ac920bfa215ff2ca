/*
 * Drives the card-reader test panel. It shows the reader's model and serial, reports each card
 * read, and lets a technician search for the reader again. The reader is opened on init to fill in
 * its name. Card events are hooked after first render, then unhooked and the reader closed when
 * Token is cancelled. A search runs in the background with the button disabled; once a reader is
 * found, it refreshes the name and re-hooks events.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers;
using Interfaces.Device.Readers.Nfc;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;

public partial class NfcDevice : BaseComponent
{
   [Inject]
   public IDeviceSearchManager<INfcReader> CardReader { get; set; }

   public string NfcReaderName { get; set; }
   public string NfcReaderValue { get; set; }
   /// <summary>
   /// Chooses the "ok-result" or "error" class for the reply text in the markup.
   /// </summary>
   public bool NfcReaderResult { get; set; }
   /// <summary>
   /// Blocks a second search from starting while one is running.
   /// </summary>
   public bool SearchButtonDisabled { get; set; }

   protected override void OnInitialized()
   {
      base.OnInitialized();

      UpdateData();
   }
   protected override void OnFirstRender()
   {
      CardReaderSubscribe();

      Token.Register(() =>
      {
         CardReaderUnsubscribe();
      });

      base.OnFirstRender();
   }

   public void UpdateData()
   {
      var isOpen = CardReader.Open();
      // If Open fails, the name falls back to a fixed placeholder text.
      NfcReaderName = isOpen ? CardReader.Device.GetModel() + " " + CardReader.Device.GetSerial() : "Невідомо";

      InvokeOnUiAsync(StateHasChangedSafe);
   }

   #region CardReader

   private void CardReaderSubscribe()
   {
      if (CardReader == null)
      {
         return;
      }

      // When the reader cannot be opened, no card events are hooked.
      var isOpen = CardReader.Open();
      if (!isOpen)
      {
         return;
      }

      // Removing before adding leaves exactly one handler of each kind, however often this runs.
      CardReader.Device.CardInserted -= CardReaderOnCardInserted;
      CardReader.Device.CardInserted += CardReaderOnCardInserted;

      CardReader.Device.CardRemoved -= DeviceOnCardRemoved;
      CardReader.Device.CardRemoved += DeviceOnCardRemoved;
   }

   private void CardReaderUnsubscribe()
   {
      if (CardReader == null)
      {
         return;
      }

      CardReader.Device.CardInserted -= CardReaderOnCardInserted;
      CardReader.Device.CardRemoved -= DeviceOnCardRemoved;
      CardReader.Close();
   }

   protected void CardReaderRefresh()
   {
      // Unhooks and closes the reader, then reopens it and hooks the events again.
      CardReaderUnsubscribe();
      CardReaderSubscribe();
   }

   private void DeviceOnCardRemoved(object? sender, EventArgs e)
   {
   }

   private void CardReaderOnCardInserted(object? sender, CommandResult<CardData> e)
   {
      // e.Value is only read when the result is OK.
      NfcReaderResult = e.Result == OperationResult.Ok;

      // On success, three lines are built: "Reader Ok.", then issuer, number and validity as
      // two-digit month/year, then IsToken. TokenRequestor is added only for tokens.
      NfcReaderValue = NfcReaderResult
          ? $"Reader Ok. {Environment.NewLine}{e.Value.Issuer} {e.Value.Number} {e.Value.ValidTill.ToString("MM/yy", CultureInfo.InvariantCulture)} {Environment.NewLine}IsToken: {e.Value.IsToken}{(e.Value.IsToken ? $", TokenRequestor: {e.Value.TokenRequestor}" : string.Empty)}"
          : $"Reader {e.Result}. {e.Description}";

      InvokeOnUiAsync(StateHasChangedSafe);
   }

   #endregion CardReader

   #region Methods

   private async Task SeacrchNfcAsync()
   {
      // The flag is checked here and set just below, before the background work starts.
      if (SearchButtonDisabled)
      {
         return;
      }

      SetSearchButtonDisabled(true);

      await Task.Run(() =>
      {
         try
         {
            // When the reader is already initialized, no search runs, but the finally block still
            // re-enables the button.
            if (CardReader.Device.IsInitialized)
            {
               return;
            }

            Logger.LogInformation("NFC Reader не знайдений, починаємо пошук...");
            // Only a successful search triggers UpdateData, which reopens the reader and sets the
            // name, and then CardReaderRefresh re-hooks events.
            var result = CardReader.Search();
            if (result)
            {
               UpdateData();
               CardReaderRefresh();
            }
         }
         catch (Exception ex)
         {
            Logger.LogError(ex, "NFC reader search failed");
         }
         finally
         {
            // The button is re-enabled even when Search throws.
            SetSearchButtonDisabled(false);
         }
      });
   }

   private void SetSearchButtonDisabled(bool disabled)
   {
      SearchButtonDisabled = disabled;

      InvokeOnUiAsync(StateHasChangedSafe);
   }
   #endregion Methods
}
