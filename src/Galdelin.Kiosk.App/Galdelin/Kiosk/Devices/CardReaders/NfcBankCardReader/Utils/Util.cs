/*
 * Stateless conversion helpers shared by the card reader code: packed decimal bytes to numbers and
 * dates, bytes to Latin-1 text, bytes to and from hex text, and binary literals and bit tests on
 * single bytes. There are two hex encoders: ToHex gives uppercase digits through BitConverter,
 * while ByteArrayToHexString gives lowercase digits and feeds PrettyPrintHexNoWrap. FromHexString
 * reverses both. It also turns the yyMMdd digits of the current date into packed decimal bytes.
 * ParseToSfiDataLocations splits the card's file locator data into the record ranges to read.
 */
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

public static class Util
{
    /// <summary>
    /// Reads only bytes 0 to 2 and adds 2000 to the year. Month and day are not zero-padded, so a
    /// month byte of 0x06 gives "6" rather than "06". Fewer than three bytes throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static String BytesToDate(this byte[] bytes)
    {
        var yyyy = 2000 + bytes[0].HcdByteToInt();
        var mm = bytes[1].HcdByteToInt();
        var dd = bytes[2].HcdByteToInt();
        return $"{yyyy}-{mm}-{dd}";
    }

    /// <summary>
    /// The high nibble is the tens digit and the low nibble the units digit, so 0x47 gives 4*10+7 =
    /// 47. Nibbles above 9 are not rejected: 0x1A gives 20.
    /// </summary>
    public static int HcdByteToInt(this byte b)
    {
        var lsb = b & 0x0F;
        var msb = (b >> 4) & 0x0F;
        return msb * 10 + lsb;
    }

    /// <summary>
    /// Any exception, including one caused by a null array, is swallowed and gives an empty string.
    /// </summary>
    public static String BytesToString(this byte[] bytes)
    {
        try
        {
            return NewString(bytes, "ISO-8859-1");
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Gives uppercase digits with no separators: BitConverter turns {0x5F, 0x20} into "5F-20", and
    /// removing the dashes leaves "5F20".
    /// </summary>
    public static String ToHex(this byte[] ba)
    {
        return BitConverter.ToString(ba).Replace("-", "");
    }

    /// <summary>
    /// A length of zero gives an empty string, and a negative length throws from the StringBuilder
    /// constructor.
    /// </summary>
    public static string GetSpaces(int length)
    {
        var buffer = new StringBuilder(length);
        for (var i = 0; i < length; i++)
        {
            buffer.Append(" ");
        }

        return buffer.ToString();
    }

    /// <summary>
    /// Format a string of Hex numbers in aligned pairs, with a variable number of spaces for indentation.
    /// </summary>
    /// <param name="in"> the String to be pretty-printed</param>
    /// <param name="indent">the left margin indentation</param>
    /// <param name="wrapLines">wrap lines after every 16 pairs</param>
    /// <returns>a pretty printed string</returns>
    public static string PrettyPrintHex(string @in, int indent, bool wrapLines)
    {
        var sb = new StringBuilder();

        for (var i = 0; i < @in.Length; i++)
        {
            var hexDigit = @in[i];
            sb.Append(hexDigit);
            var idx = i + 1;
            // After every 32nd character (16 pairs), a line break plus the indent replaces the
            // space. No separator follows the last character, so "0A0B0C" becomes "0A 0B 0C". An
            // odd-length input leaves a single digit at the end.
            if (wrapLines && idx % 32 == 0 && idx != @in.Length)
            {
                sb.Append("\n").Append(GetSpaces(indent));
            }
            else if (idx % 2 == 0 && idx != @in.Length)
            {
                sb.Append(" ");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Return a pretty printed ByteString(no line wrap, no indent)
    /// </summary>
    /// <param name="data">the bytes to print</param>
    /// <returns>a pretty printed string</returns>
    public static string PrettyPrintHexNoWrap(byte[] data)
    {
        return PrettyPrintHex(ByteArrayToHexString(data), 0, false);
    }

    /// <summary>
    /// Return the current date as numeric encoded bytes in YYMMDD format
    /// </summary>
    public static byte[] CurrentDateAsNumericEncodedByteArray => DateTime.Now.ToString("yyMMdd").FromHexString();

    /// <summary>
    /// Convert a byte array to a hex string.
    /// </summary>
    /// <param name="byteArray">the byte array</param>
    /// <returns>the hex string</returns>
    public static string ByteArrayToHexString(byte[]? byteArray)
    {
        if (byteArray == null)
        {
            return "";
        }

        return ByteArrayToHexString(byteArray, 0, byteArray.Length);
    }

    /// <summary>
    /// Converts a byte array starting at <c>startPos</c> and ending and <c>startPos + length</c>
    /// Converts a byte array into a hex string.
    /// </summary>
    /// <param name="byteArray">the source byte array</param>
    /// <param name="startPos">starting position</param>
    /// <param name="length">the number of bytes in the output</param>
    /// <returns>the hex string</returns>
    public static string ByteArrayToHexString(byte[] byteArray, int startPos, int length)
    {
        if (byteArray == null)
        {
            return "";
        }

        if (byteArray.Length < startPos + length)
        {
            throw new ArgumentException("startPos(" + startPos + ")+length(" + length + ") > byteArray.length("
                                        + byteArray.Length + ")");
        }

        var buf = new StringBuilder();

        for (var i = 0; i < length; i++)
        {
            // OR-ing with ~0xFF sets the upper 24 bits, so the value always prints as eight digits
            // "ffffffXX". Substring(6) then keeps the last two, including a leading zero: 0x0A
            // gives "ffffff0a" and then "0a".
            var intVal = 0xFF & byteArray[startPos + i]
                         | ~0xFF;
            buf.Append(intVal.ToString("x").Substring(6));
        }

        return buf.ToString();
    }

    /// <summary>
    /// Converts an Integer to a hex string. Ensures that the string has an even number of characters (0-F)
    /// </summary>
    /// <param name="i">the int</param>
    /// <returns>the hex string</returns>
    public static string Int2Hex(int i)
    {
        // Pads with one leading zero to an even length so the text splits into whole bytes: 0xABC
        // gives "abc" and then "0abc". A negative value prints as eight digits of two's
        // complement, so -1 gives "ffffffff".
        var hexVal = i.ToString("x");
        if (hexVal.Length % 2 != 0)
        {
            hexVal = "0" + hexVal;
        }

        return hexVal;
    }

    /// <summary>
    /// Extension method to convert Hex String to byte[]
    /// </summary>
    /// <param name="encoded">the hex string</param>
    /// <returns>the decoded bytes</returns>
    /// <exception cref="ArgumentException">Must be even number of hex chars</exception>
    public static byte[] FromHexString(this string encoded)
    {
        // Only the space character is removed. Tabs and line breaks, such as those PrettyPrintHex
        // adds when wrapping, stay in the input.
        encoded = RemoveSpaces(encoded);
        if (encoded.Length == 0)
        {
            return new byte[0];
        }

        if (encoded.Length % 2 != 0)
        {
            throw new ArgumentException("Input string must contain an even number of characters: " + encoded);
        }

        var result = new byte[encoded.Length / 2];
        var enc = encoded.ToCharArray();
        for (var i = 0; i < enc.Length; i += 2)
        {
            var curr = new StringBuilder(2);
            curr.Append(enc[i]).Append(enc[i + 1]);
            // Each character pair is parsed as one byte in either letter case, so "0A 0b" gives
            // {0x0A, 0x0B}. A character that is not hex makes int.Parse throw FormatException.
            result[i / 2] = (byte)int.Parse(curr.ToString(), System.Globalization.NumberStyles.HexNumber);
        }

        return result;
    }

    /// <summary>
    /// A utility method to remove spaces(' ') from a String
    /// </summary>
    /// <param name="s">the string</param>
    /// <returns>the string, with spaces removed</returns>
    public static string RemoveSpaces(string s)
    {
        return s.Replace(" ", "");
    }

    /// <summary>
    /// Return the binary String literal of the argument
    /// </summary>
    /// <param name="val">the byte</param>
    /// <returns>the 8 character binary string</returns>
    public static string Byte2BinaryLiteral(byte val)
    {
        // Convert.ToString in base 2 drops leading zeros, so the result is left-padded to eight
        // characters: 5 gives "101" and then "00000101".
        var tmp = Convert.ToString(val, 2);
        if (tmp.Length < 8)
        {
            var buf = new StringBuilder();
            for (var i = 0; i < (8 - tmp.Length); i++)
            {
                buf.Append('0');
            }

            buf.Append(tmp);
            tmp = buf.ToString();
        }

        return tmp;
    }

    /// <summary>
    /// Convert a BitSet into a Byte[]
    /// </summary>
    /// <param name="bits">the bits</param>
    /// <returns>the bytes</returns>
    public static byte[] BitSet2ByteArray(BitArray bits)
    {
        // Bit i goes into byte i/8 counted from the end, at position i%8. The array always has
        // Length/8+1 bytes, so 16 bits with bits 0 and 9 set give {0x00, 0x02, 0x01}.
        var bytes = new byte[(bits.Length / 8) + 1];
        for (var i = 0; i < bits.Length; i++)
        {
            if (bits.Get(i))
            {
                bytes[bytes.Length - i / 8 - 1] |= (byte)(1 << (i % 8));
            }
        }

        return bytes;
    }

    /// <summary>
    /// Check if a bit for a particular position is ON(1) or OFF(0)
    /// </summary>
    /// <param name="val">the byte</param>
    /// <param name="bitPos">pos 1 - 8</param>
    /// <returns>true if the bit is set</returns>
    public static bool IsBitSet(byte val, int bitPos)
    {
        // Position 1 is the least significant bit, so IsBitSet(0x80, 8) is true and IsBitSet(0x80,
        // 1) is false.
        if (bitPos is < 1 or > 8)
        {
            throw new ArgumentException("parameter 'bitPos' must be between 1 and 8. bitPos=" + bitPos);
        }

        if ((((val >> 0) >> (bitPos - 1)) & 1) == 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets a bit in a byte.
    /// </summary>
    /// <param name="data">the source</param>
    /// <param name="bitPos">bit position 1 - 8</param>
    /// <param name="on">TRUE =ON, FALSE=OFF</param>
    /// <returns>the manipulated value</returns>
    public static byte SetBit(byte data, int bitPos, bool on)
    {
        // Uses the same 1-based numbering as IsBitSet: SetBit(0x00, 3, true) gives 0x04, and
        // SetBit(0xFF, 1, false) gives 0xFE.
        if (bitPos is < 1 or > 8)
        {
            throw new ArgumentException("parameter 'bitPos' must be between 1 and 8. bitPos=" + bitPos);
        }

        if (on)
        {
            return (byte)(data | (byte)(1 << bitPos - 1));
        }

        return (byte)(data & (byte)~(1 << bitPos - 1));
    }

    /// <summary>
    /// Return an random byte[]
    /// </summary>
    /// <param name="numBytes">number of bytes</param>
    /// <returns>the random non-zero bytes</returns>
    public static byte[] GenerateRandomBytes(int numBytes)
    {
        var buf = new byte[numBytes];
        // A new cryptographic provider is created on each call. A numBytes of zero gives an empty
        // array.
        var random = new RNGCryptoServiceProvider();
        random.GetNonZeroBytes(buf);
        return buf;
    }

    /// <summary>
    /// Creates a new array with a new length. If the new length is shorter than the original
    /// array - data is truncated. If the new length is larger than the original
    /// array - data is appended at the beginning of the new array (left padded with zeros)
    /// </summary>
    /// <param name="original">the original array</param>
    /// <param name="newLength">the new array length</param>
    /// <returns>the resized array</returns>
    public static byte[] ResizeArray(byte[] original, int newLength)
    {
        if (original == null)
        {
            throw new ArgumentException("byte array cannot be null");
        }

        if (newLength < 0)
        {
            throw new ArgumentException("Illegal new length: " + newLength + ". Must be >= 0");
        }

        if (newLength == 0)
        {
            return new byte[0];
        }

        var result = new byte[newLength];
        // Keeps the rightmost bytes. Shrinking {1, 2, 3} to 2 starts copying at index 1 and gives
        // {2, 3}. Growing it to 5 copies into index 2 and gives {0, 0, 1, 2, 3}.
        var srcPos = (result.Length > original.Length) ? 0 : original.Length - result.Length;
        var destPos = (result.Length > original.Length) ? result.Length - original.Length : 0;
        var destLength = (result.Length > original.Length) ? original.Length : result.Length;

        Array.Copy(original, srcPos, result, destPos, destLength);
        return result;
    }

    internal static string NewString(byte[] bytes, String encoding)
    {
        return NewString(bytes, 0, bytes.Length, encoding);
    }

    internal static string NewString(byte[] bytes, int index, int count, String encoding)
    {
        // Encoding.GetEncoding throws for a name it does not know, and GetString throws when index
        // and count fall outside the array. BytesToString turns such failures into an empty
        // string.
        return Encoding.GetEncoding(encoding).GetString(bytes, index, count);
    }
    /// <summary>
    /// Helper method to parse Application File Locater (AFL) into SfiDataLocation objects
    /// </summary>
    /// <param name="aflData">AFL data</param>
    /// <returns>the record locations</returns>
    public static List<SfiDataLocation> ParseToSfiDataLocations(this byte[] aflData)
    {
        // Each four-byte entry holds the file identifier in the top five bits of its first byte,
        // then the first and last record numbers; the fourth byte is not read. Trailing bytes that
        // do not make a full entry are ignored.
        List<SfiDataLocation> recordLocations = new List<SfiDataLocation>(10);
        // EMV CD v4.3, Book 3.
        // Annex A.3.4
        var recordCount = aflData.Length / 4;
        for (var i = 0; i < recordCount; i++)
        {
            var offset = i * 4;
            // Shifting right by 3 drops the low three bits: 0x18 gives 3, so the entry 0x18 0x01
            // 0x03 0x00 yields records 1 to 3 of file 3.
            var sfi = (byte)((aflData[offset]) >> 3);
            var first = aflData[offset + 1];
            int last = aflData[offset + 2];

            // start is typically 1, but can be any non-zero. 
            // start <= end, so can do a simple check to see if record exists
            if (first <= last)
            {
                recordLocations.Add(new SfiDataLocation
                {
                    Sfi = sfi, First = first, Last = last
                });
            }
        }

        return recordLocations;
    }
}
