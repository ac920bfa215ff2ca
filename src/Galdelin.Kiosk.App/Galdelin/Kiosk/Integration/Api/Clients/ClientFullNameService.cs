/*
 * Sends a client full-name confirmation to the kiosk API and returns the server's OutValidateArgs.
 * Both methods POST with PostAsJsonAsync and call EnsureSuccessStatusCode, so a non-success status
 * raises HttpRequestException rather than an error carrying the body text. The Zip variant first
 * passes the arguments through ArchiverSerializer and posts that archived object to the /Zip
 * endpoint.
 */
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Garvifen.BusinessObjects.Archiver;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    class ClientFullNameService : BaseClient, IClientFullNameService
    {
        protected override Type ClientInterfaceType => typeof(IClientFullNameService);

        public ClientFullNameService(
            IServiceProvider serviceProvider,
            IHttpClientFactory httpClientFactory,
            IApiClientUrlService apiClientUrlService,
            HttpClient httpClient)
            : base(serviceProvider, httpClientFactory, apiClientUrlService, httpClient)
        {
        }
        public async Task<OutValidateArgs> ConfirmClientFullNameRequest(InValidateArgs inRequestArgs, CancellationToken token = default)
        {
            var url = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName".GetUrl();

            var response = await HttpClient.PostAsJsonAsync(url, inRequestArgs, token);
            // Throws before the body is read, so a failed call never reaches ReadJsonAsync.
            response.EnsureSuccessStatusCode();
            return await response.ReadJsonAsync<OutValidateArgs>(token: token);
        }

        public async Task<OutValidateArgs> ConfirmClientFullNameRequestZip(InValidateArgs inRequestArgs, CancellationToken token = default)
        {
            var url = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName/Zip".GetUrl();
            var archiveData = ArchiverSerializer.ArchiveObject(inRequestArgs);
            // The archived object, not inRequestArgs itself, is what gets serialized as the JSON
            // body.
            var response = await HttpClient.PostAsJsonAsync(url, archiveData, token);
            response.EnsureSuccessStatusCode();
            return await response.ReadJsonAsync<OutValidateArgs>(token: token);
        }
    }
}
