/*
 * Serves as the base for the typed API clients. It keeps one HttpClient, sends JSON POSTs through
 * it, and hands GET and checked POST calls to HttpClient extension methods. On construction it
 * subscribes to the URL service's AddressChenged event, and when that event fires it replaces its
 * HttpClient with a new named client from the factory. Dispose removes the subscription.
 * Subclasses supply ClientInterfaceType, whose Name selects the factory registration.
 */
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using System.Net.Http.Headers;

namespace Galdelin.Kiosk.Integration.Api.Clients.Base
{
    internal abstract class BaseClient : Clients.Base.IBaseClient, IDisposable
    {
        /// <summary>
        /// Only the simple Name, without the namespace, is passed to CreateClient, so it must equal
        /// the name the client was registered under. Otherwise the factory returns a client with
        /// default settings.
        /// </summary>
        protected abstract Type ClientInterfaceType { get; }

        private ILogger<BaseClient> _logger;
        protected readonly IApiClientUrlService _apiClientUrlService;
        protected IServiceProvider ServiceProvider { get; init; }
        protected IHttpClientFactory HttpClientFactory { get; init; }

        /// <summary>
        /// The setter is private, so only the AddressChenged handler replaces this client. Every
        /// request method reads the property again, so each call uses whatever client is current at
        /// that moment.
        /// </summary>
        protected HttpClient HttpClient { get; private set; }

        public BaseClient(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IApiClientUrlService apiClientUrlService, HttpClient httpClient)
        {
            ServiceProvider = serviceProvider;
            HttpClientFactory = httpClientFactory;
            HttpClient = httpClient;
            _apiClientUrlService = apiClientUrlService;
            // The logger is resolved from the provider rather than injected, so construction
            // throws if logging is not registered.
            _logger = ServiceProvider.GetRequiredService<ILogger<BaseClient>>();

            // The subscription keeps this instance reachable from the URL service until Dispose
            // removes it.
            _apiClientUrlService.AddressChenged += AddressChenged;
        }

        public virtual void Dispose()
        {
            _apiClientUrlService.AddressChenged -= AddressChenged;
        }

        void AddressChenged(object sender, Event.AddressChengedEventArgs e)
        {
            // If creating the new client fails, the error is only logged and the previous
            // HttpClient stays in use.
            try
            {
                HttpClient = RecreateClient();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected virtual HttpClient RecreateClient()
        {
            return HttpClientFactory.CreateClient(ClientInterfaceType.Name);
        }

        protected async Task<HttpResponseMessage> PostAsJsonAsync<T>(string urlPath, T value, CancellationToken token = default)
        {
            var url = new UrlBuilder(urlPath);
            HttpResponseMessage message = await HttpClient.PostAsJsonAsync((string)url, value, token);
            // This throws HttpRequestException for any non-2xx status, so a caller never receives
            // a failed response from this method.
            message.EnsureSuccessStatusCode();

            return message;
        }

        protected async Task<TResponse> PostAsJsonAsync<TRequest, TResponse>(string urlPath, TRequest value, CancellationToken token = default)
        {
            var url = new UrlBuilder(urlPath);
            using HttpResponseMessage message = await HttpClient.PostAsJsonAsync((string)url, value, token);
            message.EnsureSuccessStatusCode();

            // The body is read only after the status check, so an error body is never parsed as
            // TResponse.
            return await message.ReadJsonAsync<TResponse>(token);
        }

        /// <summary>
        /// This and the three methods below pass their arguments unchanged to same-named HttpClient
        /// extension methods, sending on the current client.
        /// </summary>
        public async Task<TResponse> GetAsync<TResponse>(
            string baseUrl,
            Dictionary<string, string> queryParams = null,
            Dictionary<string, string> headers = null,
            CancellationToken cancellationToken = default)
        {
            return await HttpClient.GetAsync<TResponse>(
                baseUrl,
                queryParams,
                headers,
                cancellationToken);
        }

        public async Task<KioskApiResult<TResponse>> GetAndCheckResponseAsync<TResponse>(
            string baseUrl,
            Dictionary<string, string> queryParams = null,
            Dictionary<string, string> headers = null,
            CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse
        {
            return await HttpClient.GetAndCheckResponseAsync<TResponse>(
                    baseUrl,
                    queryParams,
                    headers,
                    cancellationToken);
        }

        public async Task<KioskApiResult<TResponse>> PostAndCheckResponseAsync<TResponse, TRequest>(string baseUrl, TRequest requestData, Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
            where TResponse : BaseApiResponse
        {
            return await HttpClient.PostAndCheckResponseAsync<TResponse, TRequest>(
                baseUrl,
                requestData,
                headers,
                cancellationToken);
        }

        public async Task<TResponse> PostAsync<TResponse, TRequest>(string baseUrl, TRequest requestData, Dictionary<string, string> headers = null, CancellationToken cancellationToken = default) 
            where TResponse : BaseApiResponse
        {
            return await HttpClient.PostAsync<TResponse, TRequest>(
                baseUrl,
                requestData,
                headers,
                cancellationToken);
        }
    }
}
