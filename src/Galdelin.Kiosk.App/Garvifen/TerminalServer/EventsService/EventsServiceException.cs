/*
 * A plain data contract, not an Exception, that carries the monitoring server's error text; the
 * parameterless constructor sets a fixed default message.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.EventsService
{
    [DataContract]
    public class EventsServiceException
    {
        /// <summary>
        /// Holds the text behind Message and is not serialized itself.
        /// </summary>
        private string _message;

        public EventsServiceException()
        {
            _message = "Ошибка на стороне сервера технического мониторинга";
        }

        public EventsServiceException(string message)
        {
            _message = message;
        }

        /// <summary>
        /// Since DataMember marks the property, serialization reads and writes the text through
        /// this getter and setter.
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
