/*
 * Instance helper that turns a T into DataContractSerializer bytes and back, with no compression.
 */
namespace Garvifen.BusinessObjects.Archiver
{
    using System.IO;
    using System.Runtime.Serialization;

    public class Serializer<T>
    {
        public byte[] WriteObject(T data)
        {
            var ds = new DataContractSerializer(typeof(T));
            using (var br = new MemoryStream())
            {
                ds.WriteObject(br, data);

                // ToArray copies only the bytes written, not the stream's spare capacity.
                return br.ToArray();
            }
        }

        public T ExtractObject(byte[] data)
        {
            var ds = new DataContractSerializer(typeof(T));
            // Null data throws from the MemoryStream constructor.
            return (T)ds.ReadObject(new MemoryStream(data));
        }
    }
}
