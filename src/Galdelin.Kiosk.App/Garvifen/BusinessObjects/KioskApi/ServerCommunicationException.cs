/*
 * Thrown when the processing server's reply is neither a success nor an ErrorResponse: keeps the
 * raw reply and the status it is reported under.
 */
using System;
using System.Net;

namespace Garvifen.BusinessObjects.KioskApi
{
    public class ServerCommunicationException : Exception
    {
        public ServerCommunicationException(string response, HttpStatusCode statusCode)
            : base($"Unexpected reply from the server ({(int)statusCode} {statusCode}).")
        {
            Response = response;
            StatusCode = statusCode;
        }

        public string Response { get; }
        public HttpStatusCode StatusCode { get; }
        public string Description => Message;
    }
}
