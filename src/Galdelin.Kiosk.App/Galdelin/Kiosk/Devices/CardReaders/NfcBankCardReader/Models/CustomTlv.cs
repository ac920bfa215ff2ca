/*
 * One entry of a data object list (such as the card's PDOL): the tag in Value and the number of
 * bytes the card expects for it in Length.
 */
namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

public class CustomTlv
{
    public byte Length { get; set; }

    public byte[] Value { get; set; }
}
