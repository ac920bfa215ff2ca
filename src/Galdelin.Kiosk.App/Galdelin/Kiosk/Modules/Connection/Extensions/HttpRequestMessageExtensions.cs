/*
 * Attaches JSON bodies to outgoing requests, optionally encrypting them, and carries a per-request
 * certificate in the request's Options bag. Call SetOverrideCertificate before AddJsonBody,
 * because encryption reads the certificate at that moment. GetTerminalId reads the same
 * certificate to choose which terminal id the request speaks for.
 */
using Galdelin.Kiosk.Utilities.Common;
using Interfaces.Certificates;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Galdelin.Kiosk.Modules.Connection.Extensions
{
    public static class HttpRequestMessageExtensions
    {
        public static HttpRequestMessage AddJsonBody(
            this HttpRequestMessage request,
            object body,
            bool encryptRequest = false)
        {
            // When encrypting, the plain JSON is never sent. Its UTF-8 bytes are encrypted and
            // Base64-encoded into EncryptedRequest.Data, and that wrapper becomes the body, still
            // labelled application/json.
            if (encryptRequest)
            {
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));

                // GetOverrideCertificate yields null when no certificate was attached to this
                // request. A false result from the helper throws an exception rather than falling
                // back to plain JSON.
                if (CertificatesHelper.EncryptDSTU7624(json, out byte[] encryptedBytes, request.GetOverrideCertificate()))
                {
                    var encryptedRequest = new EncryptedRequest { Data = Convert.ToBase64String(encryptedBytes) };
                    var content = JsonConvert.SerializeObject(encryptedRequest);
                    request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                    return request;
                }
                else throw new Exception("Не вдалося зашифрувати запит");
            }
            else
            {
                var content = JsonConvert.SerializeObject(body);
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                return request;
            }
        }


        private static readonly HttpRequestOptionsKey<X509Certificate2> OverrideCertificateKey = new("OverrideCertificate");

        public static void SetOverrideCertificate(this HttpRequestMessage request, X509Certificate2 certificate)
        {
            request.Options.Set(OverrideCertificateKey, certificate);
        }

        /// <summary>
        /// Returns true whenever the key is present, even if the stored certificate is null;
        /// HasOverrideCertificate also requires a non-null value.
        /// </summary>
        public static bool TryGetOverrideCertificate(this HttpRequestMessage request, out X509Certificate2 overrideCertificate)
        {
            return request.Options.TryGetValue(OverrideCertificateKey, out overrideCertificate);
        }

        public static X509Certificate2 GetOverrideCertificate(this HttpRequestMessage request)
        {
            return request.Options.TryGetValue(OverrideCertificateKey, out X509Certificate2 cert) ? cert : null;
        }

        public static bool HasOverrideCertificate(this HttpRequestMessage request)
        {
            return request.Options.TryGetValue(OverrideCertificateKey, out X509Certificate2 cert) && cert != null;
        }

        public static int? GetTerminalId(this HttpRequestMessage request, ITerminalIdAccessor terminalIdAccessor)
        {
            // A certificate that maps to no terminal id falls back to the accessor's own
            // TerminalId, as does a request with no certificate.
            if (TryGetOverrideCertificate(request, out X509Certificate2 overrideCertificate) && overrideCertificate != null)
            {
                var cert = overrideCertificate;
                var terminalId = terminalIdAccessor.FromCertificate(cert);
                return terminalId ?? terminalIdAccessor.TerminalId;
            }

            return terminalIdAccessor.TerminalId;
        }
    }
}
