/*
 * Conversions for modem answers: hex text to bytes, GSM 03.38 7-bit unpacking of packed septets,
 * and a check that a USSD answer is readable text rather than noise. A USSD code sent in PDU form
 * is its characters packed as 7-bit septets, written as hex; its answer is unpacked the same way.
 */
namespace Galdelin.Kiosk.Modules.Connection.Tools.Converter
{
    public static class PduConverter
    {
        /// <summary>
        /// "0041" gives { 0x00, 0x41 }; null for empty, odd-length or non-hex text.
        /// </summary>
        public static byte[] ConvertHexToBytes(string hex)
        {
            hex = hex?.Trim();
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
                return null;

            try
            {
                return Convert.FromHexString(hex);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unpacks 7-bit septets packed into octets, low bits first, one septet per output byte:
        /// { 0xC8, 0x34 } gives "Hi" (0x48, 0x69). A trailing septet of 0 that only pads the last
        /// octet is dropped.
        /// </summary>
        public static byte[] UnpackBytes(byte[] packed)
        {
            var septets = new List<byte>(packed.Length * 8 / 7);
            int carry = 0, carryBits = 0;
            foreach (byte b in packed)
            {
                int value = (b << carryBits) | carry;
                septets.Add((byte)(value & 0x7F));
                carry = value >> 7;
                carryBits++;
                if (carryBits == 7)
                {
                    septets.Add((byte)(carry & 0x7F));
                    carry = 0;
                    carryBits = 0;
                }
            }

            if (septets.Count > 0 && septets[^1] == 0 && packed.Length % 7 == 0)
                septets.RemoveAt(septets.Count - 1);

            return septets.ToArray();
        }

        /// <summary>
        /// True for text with at least one letter or digit and no control characters other than
        /// line breaks and tabs.
        /// </summary>
        public static bool IsMeaningfulText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            return text.Any(char.IsLetterOrDigit)
                   && !text.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t');
        }

        /// <summary>
        /// Packs the characters as 7-bit septets, low bits first, and writes them as hex:
        /// "Hi" gives "C834".
        /// </summary>
        public static string ToPdu(this string text)
        {
            var packed = new List<byte>();
            int carry = 0, carryBits = 0;
            foreach (char c in text)
            {
                carry |= (c & 0x7F) << carryBits;
                carryBits += 7;
                while (carryBits >= 8)
                {
                    packed.Add((byte)carry);
                    carry >>= 8;
                    carryBits -= 8;
                }
            }

            if (carryBits > 0)
                packed.Add((byte)carry);

            return Convert.ToHexString(packed.ToArray());
        }

        /// <summary>
        /// Reverses ToPdu: "C834" gives "Hi". Text that is not hex comes back unchanged.
        /// </summary>
        public static string FromPdu(this string hex)
        {
            var bytes = ConvertHexToBytes(hex);
            return bytes == null ? hex : new string(UnpackBytes(bytes).Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// A USSD answer may come as plain text, as UCS-2 hex (four hex digits a character) or as
        /// packed 7-bit hex. Hex text is decoded the first of these two ways that gives readable
        /// text (for UCS-2, in Latin or Cyrillic letters, below U+0500, so that a number such as
        /// "380501234567" stays as it is); anything else comes back unchanged.
        /// </summary>
        public static string DetectEncodingAndDecode(string text)
        {
            var bytes = ConvertHexToBytes(text);
            if (bytes == null)
                return text;

            if (bytes.Length % 2 == 0)
            {
                var ucs2 = System.Text.Encoding.BigEndianUnicode.GetString(bytes);
                if (IsMeaningfulText(ucs2) && ucs2.All(c => c < '\u0500'))
                    return ucs2;
            }

            var septets = text.FromPdu();
            return IsMeaningfulText(septets) ? septets : text;
        }
    }
}
