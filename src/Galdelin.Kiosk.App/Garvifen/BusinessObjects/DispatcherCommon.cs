/*
 * Stateless helpers used by the business objects: RSA decryption of Base64 text to UTF-8, base-36
 * digit strings, reading an XML node's text, and seconds since midnight.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Garvifen.BusinessObjects
{
    public static class DispatcherCommon
    {
        /// <summary>
        /// Decodes the Base64 input, decrypts with PKCS#1 v1.5 padding (false turns OAEP off) and
        /// reads the bytes as UTF-8. The key must be an RSACryptoServiceProvider holding the
        /// private key, or the cast throws InvalidCastException; malformed Base64 throws
        /// FormatException.
        /// </summary>
        public static string DecryptData(string data, AsymmetricAlgorithm privateKey)
        {
            RSACryptoServiceProvider rsaProvider;
            rsaProvider = (RSACryptoServiceProvider)privateKey;

            var dataBytes = Convert.FromBase64String(data);
            var bytes = rsaProvider.Decrypt(dataBytes, false);

            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Zero gives an empty string because the loop never runs. Digits are prepended, so the
        /// string reads most significant first: 100 (2×36 + 28) gives "2S". A negative number gives
        /// a negative remainder and the character lookup throws.
        /// </summary>
        public static string EncodeToBase36(long number)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var _base36 = string.Empty;

            for (var i = number; i != 0; i = i / 36)
                _base36 = chars[Convert.ToInt32(i % 36)] + _base36;

            return _base36;
        }

        /// <summary>
        /// Returns the text of the first node matching the XPath relative to xml, including all
        /// descendant text; a null xml or no match gives an empty string rather than null.
        /// </summary>
        public static string GetNodeValue(XmlNode xml, string path)
        {
            var value = string.Empty;

            if (xml != null)
            {
                var node = xml.SelectSingleNode(path);

                if (node != null)
                    value = node.InnerText;
            }

            return value;
        }

        /// <summary>
        /// Counts seconds since midnight from the time of day only, ignoring date and milliseconds,
        /// e.g. 01:02:03 gives 3723.
        /// </summary>
        public static int GetSeconds(DateTime time) => (time.Hour * 3600) + (time.Minute * 60) + time.Second;
    }
}
