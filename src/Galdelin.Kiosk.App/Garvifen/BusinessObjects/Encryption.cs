/*
 * Wraps an arbitrary payload object for a request and for a response; neither type transforms or
 * checks the Data it carries.
 */
using System.Security.Cryptography;

namespace Garvifen.BusinessObjects
{
    public class EncryptedRequest
    {
        public EncryptedRequest() { }

        public object Data { get; set; }
    }

    public class EncryptedResponse
    {
        public EncryptedResponse() { }

        public object Data { get; set; }
    }
}
