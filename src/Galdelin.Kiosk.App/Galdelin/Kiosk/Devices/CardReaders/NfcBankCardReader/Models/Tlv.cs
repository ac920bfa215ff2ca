/*
 * One BER-TLV data object of a card's answer (EMV Book 3, Annex B): its tag, its value, the whole
 * encoded object (Data) and, for a constructed tag, the objects inside its value. Parse reads a
 * run of objects and skips the 00 and FF filler bytes between them.
 */
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

public class Tlv
{
    public byte[] Tag { get; private init; }

    /// <summary>The tag as uppercase hex, e.g. "9F38".</summary>
    public string HexTag => Tag.ToHex();

    public byte[] Value { get; private init; }

    /// <summary>The value as uppercase hex.</summary>
    public string HexValue => Value.ToHex();

    /// <summary>Tag, length and value as they were encoded.</summary>
    public byte[] Data { get; private init; }

    /// <summary>The objects inside a constructed tag's value; null for a primitive tag.</summary>
    public List<Tlv> Children { get; private init; }

    /// <summary>
    /// Throws ArgumentException when an object runs past the end of the data.
    /// </summary>
    public static List<Tlv> Parse(byte[] data)
    {
        var result = new List<Tlv>();
        var i = 0;
        while (i < data.Length)
        {
            if (data[i] is 0x00 or 0xFF)
            {
                i++;
                continue;
            }

            var start = i;
            var constructed = (data[i] & 0x20) != 0;
            // Bits b5-b1 all set: the tag goes on while the following bytes have b8 set.
            if ((data[i++] & 0x1F) == 0x1F)
            {
                while (i < data.Length && (data[i++] & 0x80) != 0)
                {
                }
            }

            var tagEnd = i;
            var length = ReadLength(data, ref i);
            if (i + length > data.Length)
            {
                throw new ArgumentException($"TLV at {start} needs {length} bytes, {data.Length - i} left");
            }

            var value = data[i..(i + length)];
            i += length;
            result.Add(new Tlv
            {
                Tag = data[start..tagEnd],
                Value = value,
                Data = data[start..i],
                Children = constructed ? Parse(value) : null
            });
        }

        return result;
    }

    /// <summary>One byte below 0x80, else 0x81 or 0x82 followed by one or two length bytes.</summary>
    private static int ReadLength(byte[] data, ref int i)
    {
        if (i >= data.Length)
        {
            throw new ArgumentException("TLV without length");
        }

        int first = data[i++];
        if (first < 0x80)
        {
            return first;
        }

        var count = first & 0x7F;
        if (count is 0 or > 2 || i + count > data.Length)
        {
            throw new ArgumentException($"Unsupported TLV length byte {first:X2}");
        }

        var length = 0;
        for (var n = 0; n < count; n++)
        {
            length = (length << 8) | data[i++];
        }

        return length;
    }
}
