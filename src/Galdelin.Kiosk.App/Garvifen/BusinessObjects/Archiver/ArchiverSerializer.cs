/*
 * Static shortcuts that create a new ArchiverSerializer<T> on each call and forward to its
 * zip-and-serialize or unzip-and-deserialize methods.
 */
namespace Garvifen.BusinessObjects.Archiver
{
    using System;
    using System.Text;
    using ICSharpCode.SharpZipLib.Zip;

    public class ArchiverSerializer
    {
        public static TV ExtractObject<TV>(byte[] zippedData)
        {
            var objectSerializer = new ArchiverSerializer<TV>();
            return objectSerializer.ExtractObject(zippedData);
        }

        public static TV ExtractObject<TV>(string zippedData)
        {
            var objectSerializer = new ArchiverSerializer<TV>();
            // The string is the Base64 text form of the zip archive bytes.
            return objectSerializer.ExtractObject(Convert.FromBase64String(zippedData));
        }

        public static byte[] ArchiveObject<T>(T zippedData)
        {
            var objectSerializer = new ArchiverSerializer<T>();
            return objectSerializer.ArchiveObject(zippedData);
        }
    }
}
