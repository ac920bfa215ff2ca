/*
 * Checks a downloaded file against the MD5 the processing server gives for its content
 * (Multimedia.MultimediaMd5, hex text in either case).
 */
using System.Security.Cryptography;

namespace Galdelin.Kiosk.Utilities
{
    public static class Cryptography
    {
        /// <summary>
        /// True when the file's MD5 equals <paramref name="hash"/>; false for a missing file or an
        /// empty hash, which cannot be checked.
        /// </summary>
        public static bool CheckFileHash(string path, string hash)
        {
            if (string.IsNullOrWhiteSpace(hash) || !File.Exists(path))
                return false;

            using var stream = File.OpenRead(path);
            return Convert.ToHexString(MD5.HashData(stream)).Equals(hash.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
