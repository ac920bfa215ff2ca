/*
 * Holds one log file's name and raw bytes with an address and a comment; nothing here reads,
 * compresses or checks the bytes.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Garvifen.BusinessObjects
{
    public class LogData
    {
        public string FileName { get; set; }

        public byte[] File { get; set; }

        public string Address { get; set; }

        public string Comment { get; set; }

        public LogData() { }
    }
}
