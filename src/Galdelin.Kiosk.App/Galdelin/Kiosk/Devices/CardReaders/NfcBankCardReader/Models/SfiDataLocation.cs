/*
 * A range of records to read in one short file (SFI), from the card's application file locator.
 * Two locations with the same file and range are equal.
 */
namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

public record SfiDataLocation
{
    public byte Sfi { get; set; }

    public byte First { get; set; }

    public int Last { get; set; }
}
