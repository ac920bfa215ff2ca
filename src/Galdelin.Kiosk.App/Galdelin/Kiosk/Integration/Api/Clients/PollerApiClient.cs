/*
 * Polls the central server for the outcome of pending confirmations: a client's payment
 * confirmation, a Telegram identification and push replies from several banks. Each request type
 * has its own Poll overload, so the compiler picks the endpoint from the argument's type, and one
 * instance serves all six IPollerClient interfaces. The client confirmation is fetched with a GET
 * keyed by the payment id. Every other poll posts the whole request as JSON and reads back the
 * matching response type.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.BankVostok;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static Galdelin.Kiosk.Integration.Api.Extensions.UriBuilderExtensions;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class PollerApiClient(IServiceProvider serviceProvider,
        IHttpClientFactory httpClientFactory,
        IApiClientUrlService apiClientUrlService,
        HttpClient httpClient)
        : BaseClient(serviceProvider,
            httpClientFactory,
            apiClientUrlService,
            httpClient),
            IPollerService,
            IPollerClient<ClientConfirmationRequest, ClientConfirmationMessage>,
            IPollerClient<TelegramIdentifcationRequest, TelegramIdentifcationResponse>,
            IPollerClient<MonoPushRequest, MonoPushResponse>,
            IPollerClient<TelriRenPushRequest, TelriRenPushResponse>,
            IPollerClient<BankVostokPushRequest, BankVostokPushResponse>,
            IPollerClient<BankPushRequest, BankPushResponse>
    {
        /// <summary>
        /// Reports IPollerService as the client's interface, even though the class also implements
        /// the six IPollerClient interfaces.
        /// </summary>
        protected override Type ClientInterfaceType => typeof(IPollerService);

        public async Task<ClientConfirmationMessage> Poll(ClientConfirmationRequest request,
           CancellationToken token = default)
        {
            // The payment id travels as the payId query parameter, so only that field of the
            // request reaches the server.
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/GetClientConfirmationMessage")
                .Query("payId", request.PayId);

            return await GetAsync<ClientConfirmationMessage>(url, cancellationToken: token);
        }

        public async Task<TelegramIdentifcationResponse> Poll(TelegramIdentifcationRequest request,
           CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/CheckTelegramIdentifcation");

            // Unlike the confirmation poll, this sends the whole request object as the JSON body.
            return await PostAsJsonAsync<TelegramIdentifcationRequest, TelegramIdentifcationResponse>(url, request, token);
        }

        public async Task<MonoPushResponse> Poll(MonoPushRequest request,
            CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/CheckMonoPushResponse");

            // Same POST pattern as the Telegram poll; only the path and the request and response
            // types differ.
            return await PostAsJsonAsync<MonoPushRequest, MonoPushResponse>(url, request, token);
        }

        public async Task<TelriRenPushResponse> Poll(TelriRenPushRequest request,
           CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/CheckTelriRenPushResponse");

            return await PostAsJsonAsync<TelriRenPushRequest, TelriRenPushResponse>(url, request, token);
        }

        /// <inheritdoc/>
        public async Task<BankVostokPushResponse> Poll(BankVostokPushRequest request,
           CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/CheckBankVostokPushResponse");

            return await PostAsJsonAsync<BankVostokPushRequest, BankVostokPushResponse>(url, request, token);
        }

        /// <inheritdoc/>
        public async Task<BankPushResponse> Poll(BankPushRequest request,
           CancellationToken token = default)
        {
            // The generic bank push poll sits beside the bank-specific ones, and a caller reaches
            // this endpoint only by passing a BankPushRequest.
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Messages/MessagePoll/CheckBankPushResponse");

            return await PostAsJsonAsync<BankPushRequest, BankPushResponse>(url, request, token);
        }
    }
}
