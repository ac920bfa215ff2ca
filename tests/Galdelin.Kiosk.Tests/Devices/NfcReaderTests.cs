/*
 * Starts a kiosk with UseNfcReader on, takes the reader's search manager from its services, makes
 * sure the reader is found and open, then puts cards on the virtual reader and checks the number
 * and expiry each CardInserted event carries. Read handles one card at a time: it subscribes,
 * places the card, waits for the read and then for the removal. The last part swaps cards while a
 * handler still blocks the first card's event. The finally block switches the reader off in the
 * shared settings and stops the kiosk.
 */
using Galdelin.Kiosk.Tests.Services;
using System.Collections.Concurrent;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>
/// The contactless reader as the program's start registers it (AddCardReaders): pcscd with
/// vsmartcard's virtual reader (.ci/run starts it) and the card stand-in on it.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class NfcReaderTests
{
    /// <summary>
    /// The BlockingCollection passes the event's result from the reader's thread to the test
    /// thread. Waiting for CardRemoved after removing the card keeps the next Read from starting
    /// while this card is still seen. The finally block unhooks both handlers, so later cards do
    /// not land in this call's collection.
    /// </summary>
    private static CommandResult<CardData> Read(IDeviceSearchManager<INfcReader> reader, string pan, string expiry, string scheme)
    {
        var read = new BlockingCollection<CommandResult<CardData>>();
        var removed = new ManualResetEventSlim();
        EventHandler<CommandResult<CardData>> inserted = (_, e) => read.Add(e);
        EventHandler gone = (_, _) => removed.Set();
        reader.Device.CardInserted += inserted;
        reader.Device.CardRemoved += gone;
        try
        {
            var card = DeviceStandIns.Card(pan, expiry, scheme);
            Assert.True(read.TryTake(out var result, TimeSpan.FromSeconds(20)), "no card read");
            DeviceStandIns.Remove(card);
            Assert.True(removed.Wait(TimeSpan.FromSeconds(10)), "the card's removal was not seen");
            return result;
        }
        finally
        {
            reader.Device.CardInserted -= inserted;
            reader.Device.CardRemoved -= gone;
        }
    }

    [Fact]
    public async Task The_reader_found_at_start_reads_each_card_s_number_and_expiry()
    {
        var (app, server) = await DeviceStandIns.StartKioskAsync(settings => settings.DeviceSettings.UseNfcReader = true);
        try
        {
            var reader = app.Services.GetRequiredService<IDeviceSearchManager<INfcReader>>();
            // The start has searched already, unless another process's settings write came first.
            Assert.True(reader.Device.IsFound == true || reader.Search());
            Assert.True(reader.Device.IsFound);
            Assert.StartsWith("Virtual PCD", reader.Device.GetModel());
            Assert.True(reader.Open());

            var visa = Read(reader, "4111111111111111", "2712", "visa");
            // The test expects expiry "2712" to be read as 1 Dec 2027 for this card.
            Assert.Equal((OperationResult.Success, "4111111111111111", new DateTime(2027, 12, 1)), (visa.Result, visa.Value.Number, visa.Value.ValidTill));

            var mastercard = Read(reader, "5500000000000004", "2602", "mastercard");
            // The test expects expiry "2602" on this card to be read as 28 Feb 2026.
            Assert.Equal((OperationResult.Success, "5500000000000004", new DateTime(2026, 2, 28)), (mastercard.Result, mastercard.Value.Number, mastercard.Value.ValidTill));

            // A 15-digit number is not taken as a card number.
            var amex = Read(reader, "378282246310005", "2712", "visa");
            // The read reports NotFound, not Success, for the 15-digit number.
            Assert.Equal(OperationResult.NotFound, amex.Result);

            // A card taken away and another put on while the first one's event is still handled:
            // the second is read too.
            var numbers = new BlockingCollection<string>();
            var swapped = new ManualResetEventSlim();
            // This handler records the number, then blocks the reader's event for up to 20 s until
            // swapped is set, holding the first card's event open while the cards are swapped.
            EventHandler<CommandResult<CardData>> slow = (_, e) => { numbers.Add(e.Value?.Number); swapped.Wait(TimeSpan.FromSeconds(20)); };
            reader.Device.CardInserted += slow;
            var first = DeviceStandIns.Card("4111111111111111", "2712", "visa");
            Assert.True(numbers.TryTake(out var number, TimeSpan.FromSeconds(20)), "no card read");
            DeviceStandIns.Remove(first);
            var second = DeviceStandIns.Card("5500000000000004", "2712", "mastercard");
            // Gives the reader two seconds to see the second card while the first event is still
            // blocked.
            Thread.Sleep(2000);
            swapped.Set();
            Assert.True(numbers.TryTake(out number, TimeSpan.FromSeconds(20)), "the second card was not read");
            // The second take must yield the second card's number; the first take above held the
            // first card's.
            Assert.Equal("5500000000000004", number);
            reader.Device.CardInserted -= slow;
            DeviceStandIns.Remove(second);
            // The slow handler is removed, and the card taken off, before the reader is closed.
            reader.Close();
        }
        finally
        {
            // The reader flag is process-wide, so it is switched off before the next test.
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UseNfcReader = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }
}
