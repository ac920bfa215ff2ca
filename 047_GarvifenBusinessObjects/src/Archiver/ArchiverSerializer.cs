/*
 * Static shortcuts that create a new ArchiverSerializer<T> on each call and forward to its
 * zip-and-serialize or unzip-and-deserialize methods.
 */
namespace Garvifen.BusinessObjects.Archiver
{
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
            // The string's UTF-8 bytes are passed on and read as the zip archive itself.
            return objectSerializer.ExtractObject(Encoding.UTF8.GetBytes(zippedData));
        }

        public static byte[] ArchiveObject<T>(T zippedData)
        {
            var objectSerializer = new ArchiverSerializer<T>();
            return objectSerializer.ArchiveObject(zippedData);
        }
    }
}
