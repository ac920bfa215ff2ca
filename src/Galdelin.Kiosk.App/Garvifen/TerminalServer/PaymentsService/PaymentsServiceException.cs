/*
 * A plain data contract, not an Exception, that carries the payment server's error text; the
 * parameterless constructor sets a fixed default message.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.PaymentsService
{
    [DataContract]
    public class PaymentsServiceException
    {
        public PaymentsServiceException()
        {
            Message = "Ошибка на стороне сервера приема платежей";
        }

        public PaymentsServiceException(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Message is the only serialized member.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }
}
