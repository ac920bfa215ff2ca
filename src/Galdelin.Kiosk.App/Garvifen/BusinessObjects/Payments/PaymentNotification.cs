/*
 * Describes one notification about a payment: which payment, the channel, the content type, the
 * recipient and the text, with an optional batch id. It is a data contract with an empty
 * namespace. It implements IIdentifier<long> by exposing PayId as Id. A null batch id is left out
 * of serialized output.
 */
using System.Runtime.Serialization;
using Galdelin.Kiosk.Data.Enums;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Оповещения по платежу
    /// </summary>
    [DataContract(Name = "PaymentNotification", Namespace = "")]
    public class PaymentNotification : IIdentifier<long>
    {
        /// <summary>
        /// ID платежа
        /// </summary>
        [DataMember]
        public long PayId { get; set; }

        /// <summary>
        /// Вид оповещения
        /// </summary>
        [DataMember]
        public NotificationType NotifyBy { get; set; }

        /// <summary>
        /// Вид содержания сообщения
        /// </summary>
        [DataMember]
        public NotificationContentType ContentType { get; set; }

        /// <summary>
        /// Получатель
        /// </summary>
        [DataMember]
        public string Recipient { get; set; }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// ID пачки
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long? BathchId { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PaymentNotification()
        {
        }

        /// <summary>
        /// Конструктор полный
        /// </summary>
        public PaymentNotification( long payId, NotificationType notifyBy, string recipient)
        {
            // ContentType keeps its enum default, and Message and BathchId stay null until set.
            PayId = payId;
            NotifyBy = notifyBy;
            Recipient = recipient;
        }

        #region IIdentifier<long> Members
        public long Id
        {
            // Id is the payment id, so several notifications for one payment share the same Id.
            get { return PayId; }
        }

        #endregion
    }
}
