/*
 * Builds GET PROCESSING OPTIONS (80 A8 00 00) with the terminal data the card asks for in its PDOL:
 * template 83 holds, for each PDOL entry in order, a value of exactly the asked length. The
 * terminal answers as a contactless kiosk in Ukraine paying in hryvnia: EMV mode with online
 * capability, amount 0, today's date, a random unpredictable number; tags it does not know are
 * sent as zeros. Flatter lists every object of a TLV tree, parents before their children.
 */
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Commands;

public static class GpoCommandBuilder
{
    private static readonly Dictionary<string, Func<byte[]>> TerminalData = new()
    {
        // Terminal transaction qualifiers: contactless EMV, online capable.
        { "9F66", () => [0x36, 0x00, 0x40, 0x00] },
        // Terminal country code and transaction currency code (ISO 3166 / ISO 4217: 804, 980).
        { "9F1A", () => [0x08, 0x04] },
        { "5F2A", () => [0x09, 0x80] },
        // Terminal type: unattended, online only, operated by the merchant.
        { "9F35", () => [0x25] },
        { "9A", () => Util.CurrentDateAsNumericEncodedByteArray },
        { "9F37", () => Util.GenerateRandomBytes(4) },
    };

    public static byte[] ConstructGetProcessingOptsCommand(List<CustomTlv> pdol)
    {
        var data = new List<byte>();
        foreach (var entry in pdol)
        {
            var value = TerminalData.TryGetValue(entry.Value.ToHex(), out var terminalValue)
                ? terminalValue()
                : [];
            // The card reads fixed lengths: a known value is cut or left-padded with zeros to fit.
            data.AddRange(Util.ResizeArray(value, entry.Length));
        }

        return [0x80, 0xA8, 0x00, 0x00, (byte)(data.Count + 2), 0x83, (byte)data.Count, .. data, 0x00];
    }

    public static List<Tlv> Flatter(ICollection<Tlv> tlvs, List<Tlv> result)
    {
        foreach (var tlv in tlvs)
        {
            result.Add(tlv);
            if (tlv.Children != null)
            {
                Flatter(tlv.Children, result);
            }
        }

        return result;
    }
}
