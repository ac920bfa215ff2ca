/*
 * Static helpers built on DataContractSerializer and XmlSerializer that work with bytes, with
 * strings and as extension methods. WriteToString and the string overload of ExtractObject both go
 * through UTF-8, so a string made by one reads back with the other.
 */
namespace Garvifen.BusinessObjects.Archiver
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;

    public static class Serializer
    {
        public static byte[] WriteObject<T>(T data)
        {
            var ds = new DataContractSerializer(typeof(T));
            using (var br = new MemoryStream())
            {
                ds.WriteObject(br, data);

                return br.ToArray();
            }
        }

        public static string WriteToString<T>(T data)
        {
            var bytes = WriteObject(data);
            // Decodes the serializer's UTF-8 XML output as text.
            return Encoding.UTF8.GetString(bytes);
        }

        public static T ExtractObject<T>(string data)
        {
            var dataB = Encoding.UTF8.GetBytes(data);
            return ExtractObject<T>(dataB);
        }

        public static T ExtractObject<T>(byte[] data)
        {
            var ds = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream(data))
            {
                return (T)ds.ReadObject(ms);
            }
        }

        /// <summary>
        /// Extension on string that parses XML text into a T with an XmlSerializer built for T.
        /// </summary>
        public static T DeserializeXml<T>(this string plaintext)
        {
            var sourceObj = new XmlSerializer(typeof(T));
            using (TextReader reader = new StringReader(plaintext))
            {
                return (T)sourceObj.Deserialize(reader);
            }
        }

        public static string SerializeXml<T>(this T toSerialize)
        {
            // Uses the runtime type rather than T, so a derived object is written with its own
            // members. A null value throws NullReferenceException at GetType.
            var serializer = new XmlSerializer(toSerialize.GetType());
            using (var textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }
    }
}
