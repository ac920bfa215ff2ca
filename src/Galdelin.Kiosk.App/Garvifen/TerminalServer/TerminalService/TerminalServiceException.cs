/*
 * A plain serializable data contract, not an Exception, that carries the terminal server's error
 * text; the parameterless constructor fills in a fixed default message.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.TerminalService
{
    [DataContract]
    public class TerminalServiceException
    {
        public TerminalServiceException()
        {
            Message = "Ошибка на стороне сервера терминалов";
        }

        public TerminalServiceException(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Message is the only DataMember, so it is the only value serialized.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }
}
