/*
 * Checks whether the central server answers by fetching an integer from the ping endpoint and
 * treating -1 as a live connection. PingAsync logs every failure, from timeouts to HTTP errors,
 * and turns it into false, so callers only ever see true or false. Ping wraps it for synchronous
 * callers.
 */
using Garvifen.BusinessObjects.Exceptions;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Net.Http;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Integration.Api.Extensions;
using HttpClientExtensions = System.Net.Http.Json.HttpClientJsonExtensions;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class PingService(IServiceProvider serviceProvider,
        IHttpClientFactory httpClientFactory,
        IApiClientUrlService apiClientUrlService,
        HttpClient httpClient)
        : BaseClient(serviceProvider,
            httpClientFactory,
            apiClientUrlService,
            httpClient),
            IPingService
    {
        private static readonly ILogger Logger = Log.ForContext<PingService>();

        protected override Type ClientInterfaceType => typeof(IPingService);

        public bool Ping()
        {
            // Blocks on PingAsync through RunSync and returns the same true or false.
            return PingAsync().RunSync();
        }

        public async Task<bool> PingAsync(CancellationToken token = default)
        {
            try
            {
                // The URL is built straight from the relative path with a new UrlBuilder, not
                // through GetUrl as the other clients do.
                var url = new UrlBuilder("v1.0/Kiosk/Update/Ping");

                var response = await HttpClient.GetAsync(url, token);
                var ping = await response.ReadJsonAsync<int>(token);

                // Any other number, such as 0 or 1, means no connection, the same as an error.
                return ping == -1;
            }
            catch (TimeoutException)
            {
                Logger.Information("З'єднання може бути відсутнє");
            }
            catch (CommunicationException)
            {
                Logger.Information("З'єднання може бути відсутнє");
            }
            catch (StatusCodeException exc)
            {
                // Shows the status by name and number, for example NotFound (404), and appends the
                // message only when it is not empty.
                Logger.Information(
                    $"З'єднання відсутнє. HttpCode: {exc.StatusCode} ({(int?)exc.StatusCode}){(string.IsNullOrEmpty(exc.Message) ? "" : ", Message: " + exc.Message)}.");
                // ignored
            }
            catch (HttpRequestException exc)
            {
                Logger.Information(
                    $"З'єднання відсутнє. HttpCode: {exc.StatusCode} ({(int?)exc.StatusCode}){(string.IsNullOrEmpty(exc.Message) ? "" : ", Message: " + exc.Message)}.");
                // ignored
            }
            catch (Exception exc)
            {
                // This catch also takes the OperationCanceledException from a cancelled token, so
                // a cancellation is logged as an error and reported as false.
                Logger.Error(exc, "З'єднання відсутнє");
            }

            return false;
        }
    }
}
