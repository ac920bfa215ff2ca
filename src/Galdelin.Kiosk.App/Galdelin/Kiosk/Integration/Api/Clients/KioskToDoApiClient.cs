/*
 * Fetches the kiosk's pending to-do items from the central API and posts updates to them, both as
 * JSON POSTs on the HttpClient inherited from BaseClient. A non-success status makes either call
 * throw through EnsureSuccessStatusCode before any response body is read.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Garvifen.BusinessObjects.KioskToDo;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class KioskToDoApiClient : BaseClient, IKioskToDoApiClient
    {
        /// <summary>
        /// Reports IKioskToDoApiClient to BaseClient as this client's interface.
        /// </summary>
        protected override Type ClientInterfaceType => typeof(IKioskToDoApiClient);

        public KioskToDoApiClient(
            IServiceProvider serviceProvider,
            IHttpClientFactory httpClientFactory,
            IApiClientUrlService apiClientUrlService,
            HttpClient httpClient)
            : base(serviceProvider, httpClientFactory, apiClientUrlService, httpClient)
        {

        }

        public async Task<List<KioskToDoItem>?> GetKioskToDoItemsAsync(GetToDoRequest request, CancellationToken token = default)
        {
            var url = "v1.0/Kiosk/KioskToDo/GetKioskToDoItems".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, request, token);
            response.EnsureSuccessStatusCode();
            // The nullable return type passes through whatever ReadJsonAsync yields, so callers
            // must allow for a null list as well as an empty one.
            return await response.ReadJsonAsync<List<KioskToDoItem>>(token);
        }

        public async Task SentToDosAsync(UpdateToDosRequest request, CancellationToken token = default)
        {
            var url = "v1.0/Kiosk/KioskToDo/SendToDos".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, request, token);
            response.EnsureSuccessStatusCode();
        }
    }
}
