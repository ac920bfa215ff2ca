/*
 * Conversions for modem answers: hex text to bytes, GSM 03.38 7-bit unpacking of packed septets,
 * and a check that a USSD answer is readable text rather than noise.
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
    }
}
