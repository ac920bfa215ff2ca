/*
 * Lets XmlSerializer read and write a Queue<T> as a "queue" element whose items are each wrapped
 * in an ItemTagName element, inside which XmlSerializer for T writes the item. WriteXml enumerates
 * from front to back and ReadXml enqueues in document order, so a round trip keeps the queue
 * order. ReadXml appends to any items already queued.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Utilities.DataStructures
{
    [XmlRoot("queue")]
    public class SerializableQueue<T> : Queue<T>, IXmlSerializable
    {
        private const string DEFAULT_ITEM_TAG = "Item";

        /// <summary>
        /// Subclasses override this to change the wrapper element name, and both reading and
        /// writing use it.
        /// </summary>
        protected virtual string ItemTagName => DEFAULT_ITEM_TAG;

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var serializer = new XmlSerializer(typeof(T));
            // IsEmptyElement must be read before Read moves past the start tag, and for an empty
            // "queue" element that Read consumes the whole element.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement(ItemTagName);
                T item = (T)serializer.Deserialize(reader);
                base.Enqueue(item);
                reader.ReadEndElement();
                // MoveToContent skips whitespace so that the loop test sees the next item element
                // or the closing tag.
                reader.MoveToContent();
            }                
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var serializer = new XmlSerializer(typeof(T));
            foreach (T item in this)
            {                
                writer.WriteStartElement(ItemTagName);
                serializer.Serialize(writer, item);
                writer.WriteEndElement();
            }
        }        
    }
}
