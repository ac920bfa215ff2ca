/*
 * Sends certificate requests to the kiosk API and, for the generate calls, returns the response
 * body decoded as a byte array. GenerateAsync and GenerateRemoteAsync build their POST by hand,
 * archive the arguments with ArchiverSerializer as JSON content, and turn any non-success status
 * into an Exception carrying the response text. SendPaymentSignKeyAsync builds its request through
 * CreateRequest and checks it with CheckResponseAsync, which raises the same kind of error. All
 * requests go through the HttpClient handed to BaseClient.
 */
using System;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Polly;
using Polly.Registry;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Certificates;
using static System.String;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    class CertificatesApiClient : BaseClient, ICertificatesApiClient
    {
        protected override Type ClientInterfaceType => typeof(ICertificatesApiClient);

        public CertificatesApiClient(
            IServiceProvider serviceProvider,
            IHttpClientFactory httpClientFactory,
            IApiClientUrlService apiClientUrlService,
            HttpClient httpClient)
            : base(serviceProvider, httpClientFactory, apiClientUrlService, httpClient)
        {
        }

        public async Task<byte[]> GenerateAsync(CertificateGenerationArgs args, CancellationToken token = default)
        {
            // A null or empty CertificateSerial selects the GenerateNewCertificate endpoint; any
            // other serial selects GenerateCertificate.
            var url = new UrlBuilder(IsNullOrEmpty(args.CertificateSerial)
                ? "v2.0/Kiosk/Command/GenerateNewCertificate/Zip"
                : "v2.0/Kiosk/Command/GenerateCertificate/Zip");

            // If ArchiveObject returns null, the null-conditional call skips CreateJsonContent and
            // the request is sent with no body.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Headers = { { "UserInfo", GetUserInfo(args.Login, args.Password) } },
                Content = ArchiverSerializer.ArchiveObject(args)?.CreateJsonContent()
            };
            requestMessage.Headers.Add("KioskId", $"{args.KioskID}");
            // Marks the request with the IgnoreAuthRequestHandler option, which IgnoreAuth then
            // reads back as true.
            requestMessage.SetIgnoreAuth();

            var response = await HttpClient.SendAsync(requestMessage, token);
            if(!response.IsSuccessStatusCode)
            {
                var errMessage = await response.Content.ReadAsStringAsync(token);

                throw new Exception(errMessage);
            }
            return await response.ReadJsonAsync<byte[]>(token: token);
        }

        public async Task<byte[]> GenerateRemoteAsync(CertificateGenerationArgs args, CancellationToken token = default)
        {
            // Unlike GenerateAsync, this request carries no UserInfo or KioskId header and is not
            // marked to skip auth handling.
            var url = new UrlBuilder("v2.0/Kiosk/Command/GenerateCertificate/NewKioskZip");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = ArchiverSerializer.ArchiveObject(args)?.CreateJsonContent()
            };

            var response = await HttpClient.SendAsync(requestMessage, token);
            if(!response.IsSuccessStatusCode)
            {
                var errMessage = await response.Content.ReadAsStringAsync(token);
                throw new Exception(errMessage);
            }
            return await response.ReadJsonAsync<byte[]>(token: token);
        }

        public async Task SendPaymentSignKeyAsync(PaymentSignCertificateArgs args, CancellationToken token = default)
        {
            var data = ArchiverSerializer.ArchiveObject(args);

            // CheckResponseAsync throws an Exception with the body text on a non-success status;
            // on success nothing is read from the response.
            var response = await HttpClient.SendAsync(data.CreateRequest(
                    HttpMethod.Post,
                    "/v2.0/Kiosk/Command/PaymentSignKey/Zip".GetUrl()), token)
                .CheckResponseAsync();
        }

        /// <summary>
        /// Joins login and password with "||", encodes the result as UTF-8 and then as Base64; for
        /// login "a" and password "b", the text "a||b" becomes "YXx8Yg==".
        /// </summary>
        private string GetUserInfo(string login, string password)
        {
            var bytesToEncode = Encoding.UTF8.GetBytes($"{login}||{password}");
            return Convert.ToBase64String(bytesToEncode);
        }
    }
}
