/*
 * Thrown when the processing server answers a request with a status outside 2xx: carries that
 * status and the reply's body as the message. ReadJsonAsync throws it; the senders and the service
 * menu catch it to log the failure and try again later.
 */
using System;
using System.Net;

namespace Garvifen.BusinessObjects.Exceptions
{
    public class StatusCodeException : Exception
    {
        public StatusCodeException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
