/*
 * Converts a Payment to and from a fixed XML shape: a Payment element holding PayID, ServiceID,
 * Properties, CashAmount, PayAmount, ComissionAmount and TimeOpened, in that order. WriteXml emits
 * these elements from Current. ReadXml walks them in the same order, creating Current when needed
 * and filling its members.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Строковые представление сервисно-сеансового соответствия
    /// для IReceiveData PixelPrinter
    /// </summary>
    public class SerializibleServicePayment
    {
        public Payment Current;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SerializibleServicePayment() { }

        /// <summary>
        /// Создает объект класса
        /// </summary>
        /// <param name="payment"></param>
        public SerializibleServicePayment(Payment payment)
        {
            Current = payment;
        }

        public void ReadXml(XmlReader reader)
        {
            // A new Payment is made only when none was passed in; otherwise the existing object is
            // overwritten in place.
            if (Current == null) Current = new Payment();

            // Reading is strictly sequential. Each element must appear in exactly this order, and
            // a missing or renamed one makes ReadStartElement throw XmlException.
            reader.ReadStartElement("Payment");
            reader.ReadStartElement("PayID");
            // After ReadStartElement the reader sits on the text node, so Value is the element's
            // text. Skip moves past it and ReadEndElement consumes the closing tag.
            Current.PayID = Convert.ToInt64(reader.Value);
            reader.Skip();
            reader.ReadEndElement();
            reader.ReadStartElement("ServiceID");
            Current.ServiceID = Convert.ToInt32(reader.Value);
            reader.Skip();
            reader.ReadEndElement();

            // An empty Properties, written as <Properties></Properties> or self-closing, reads as
            // an empty string.
            Current.Properties = reader.ReadElementString("Properties");

            reader.ReadStartElement("CashAmount");
            // Amounts go through ToDecimal, so an unreadable amount becomes 0 instead of throwing.
            // The ids and the time use Convert and throw on bad text.
            Current.CashAmount = ToDecimal(reader.Value);
            reader.Skip();
            reader.ReadEndElement();

            reader.ReadStartElement("PayAmount");
            Current.PayAmount = ToDecimal(reader.Value);
            reader.Skip();
            reader.ReadEndElement();

            reader.ReadStartElement("ComissionAmount");
            Current.CommAmount = ToDecimal(reader.Value);
            reader.Skip();
            reader.ReadEndElement();

            reader.ReadStartElement("TimeOpened");
            Current.TimeOpened = Convert.ToDateTime(reader.Value);
            reader.Skip();
            reader.ReadEndElement();

            reader.ReadEndElement();
        }

        private decimal ToDecimal(string value)
        {
            decimal tmp;
            // Uses invariant culture with NumberStyles.Float. "12.50" gives 12.50, while "12,50"
            // fails because thousands separators are not allowed, and the method returns 0.
            if (decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp))
            {
                return tmp;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Current must be set before writing.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Payment");

            writer.WriteStartElement("PayID");
            writer.WriteValue(Current.PayID);
            writer.WriteEndElement();

            writer.WriteStartElement("ServiceID");
            writer.WriteValue(Current.ServiceID);
            writer.WriteEndElement();

            writer.WriteStartElement("Properties");
            writer.WriteValue(Current.Properties);
            writer.WriteEndElement();

            writer.WriteStartElement("CashAmount");
            // WriteValue writes decimals in invariant form, which ToDecimal reads back unchanged.
            writer.WriteValue(Current.CashAmount);
            writer.WriteEndElement();

            writer.WriteStartElement("PayAmount");
            writer.WriteValue(Current.PayAmount);
            writer.WriteEndElement();

            writer.WriteStartElement("ComissionAmount");
            writer.WriteValue(Current.CommAmount);
            writer.WriteEndElement();

            writer.WriteStartElement("TimeOpened");
            writer.WriteValue(Current.TimeOpened);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

    }
}
