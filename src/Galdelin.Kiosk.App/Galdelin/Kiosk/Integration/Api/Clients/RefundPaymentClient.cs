/*
 * Sends refund requests for payments, and SMS confirmations for refunds, to the central server.
 * Each is a JSON POST whose deserialized JSON reply is returned as it comes. The two calls share
 * no state here, so any order between them is up to the caller.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.RefundPaymentData;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpClientExtensions = System.Net.Http.Json.HttpClientJsonExtensions;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class RefundPaymentClient(IServiceProvider serviceProvider,
        IHttpClientFactory httpClientFactory,
        IApiClientUrlService apiClientUrlService,
        HttpClient httpClient)
        : BaseClient(serviceProvider,
            httpClientFactory,
            apiClientUrlService,
            httpClient),
        IRefundPaymentClient
    {
        protected override Type ClientInterfaceType => typeof(IRefundPaymentClient);

        public async Task<RefundPaymentsResponse> RefundPaymentAsync(RefundPaymentsRequest request,
            CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Refund/RefundPayment");

            // No status check is made here, and any handling of a failed status is left to
            // ReadJsonAsync.
            var response = await HttpClient.PostAsJsonAsync(url, request, token);
            var ping = await response.ReadJsonAsync<RefundPaymentsResponse>(token);

            return ping;
        }

        public async Task<RefundSmsConfirmResponse> RefundPaymentSmsConfirmAsync(RefundSmsConfirmRequest request,
            CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Refund/RefundPaymentSmsConfirm");

            // Posts to its own path but otherwise works the same way as RefundPaymentAsync.
            var response = await HttpClient.PostAsJsonAsync(url, request, token);
            var ping = await response.ReadJsonAsync<RefundSmsConfirmResponse>(token);

            return ping;
        }
    }
}
