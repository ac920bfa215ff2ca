/*
 * String path helpers that add an extension, create a file's parent folder and turn backslashes
 * into forward slashes.
 */
using System.IO;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class PathHelper
    {
        public static string AddExtensionIfNotEqual(this string pah, string extention)
        {
            // GetExtension includes the dot and the comparison is case-sensitive, so a.TXT with
            // .txt becomes a.TXT.txt.
            if (Path.GetExtension(pah) == extention) return pah;
            return pah + extention;
        }

        public static void EnsureDirectoryForFile(this string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>Приводить всі '\' до '/'</summary>
        public static string NormalizePath(this string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
