/*
 * Wraps the back-office HTTP endpoints a kiosk uses around a payment. Each method builds a
 * versioned relative URL with UriBuilderExtensions.GetUrl, sometimes adds query parameters, then
 * sends a GET or a JSON POST through the HttpClient inherited from BaseClient. Send-only calls
 * such as delivery, cassette open and close, notification and ping return nothing and throw on a
 * non-success status. Lookups deserialize the body with ReadJsonAsync. Verification calls go
 * through the base PostAndCheckResponseAsync helper and return a nullable KioskApiResult wrapper,
 * and the lookup by transaction receives archived bytes that ArchiverSerializer unpacks.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Receipt;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.Integration.Api.Clients;

/// <summary>
/// All four constructor arguments go straight to BaseClient, and the HttpClient used by every
/// method here comes from that base, so the class keeps no fields of its own.
/// </summary>
internal class PaymentsApiClient(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IApiClientUrlService apiClientUrlService, HttpClient httpClient) : BaseClient(serviceProvider, httpClientFactory, apiClientUrlService, httpClient), IPaymentsApiClient
{
    /// <summary>
    /// Reports IPaymentsApiClient as the client interface type for the BaseClient override.
    /// </summary>
    protected override Type ClientInterfaceType => typeof(IPaymentsApiClient);

    public async Task SendPaymentAsync(Payment payment, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Delivery");
        // The Payment is serialized as JSON in the request body, and since nothing is returned,
        // callers learn of success only because no exception is thrown.
        var response = await HttpClient.PostAsJsonAsync(url, payment, token);
        // EnsureSuccessStatusCode throws HttpRequestException for any status outside 200–299,
        // which is how a failed delivery reaches the caller.
        response.EnsureSuccessStatusCode();
    }

    public async Task OpenCassetteAsync(Cassette cassette, CancellationToken token)
    {
        // Opening uses the v1.0 route while the matching close call targets v2.0, so the two
        // cassette operations are versioned independently.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Cassette/Open");
        var response = await HttpClient.PostAsJsonAsync(url, cassette, token);
        response.EnsureSuccessStatusCode();
    }

    public async Task CloseCassetteAsync(Cassette cassette, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v2.0/Kiosk/Payment/Cassette/Close");
        var response = await HttpClient.PostAsJsonAsync(url, cassette, token);
        response.EnsureSuccessStatusCode();
    }

    public async Task AddClientToPaymentByPhoneAsync(ClientByPhoneDto info,
        CancellationToken token = default)
    {
        // Posts the phone-based client info for the payment, and a non-success status throws
        // because no value is returned.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Info/ClientByPhone");
        var response = await HttpClient.PostAsJsonAsync(url, info, token);
        response.EnsureSuccessStatusCode();
    }

    public async Task<OutValidateArgs> ValidateAsync(InValidateArgs validateArgs, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Validate");
        var response = await HttpClient.PostAsJsonAsync(url, validateArgs, token);
        // Unlike the send-only methods, the status code is not checked here, and the response goes
        // straight to ReadJsonAsync to produce OutValidateArgs.
        return await response.ReadJsonAsync<OutValidateArgs>(token);
    }

    public async Task<Payment> GeveldeNixAsync(long paymentId, CancellationToken token)
    {
        // The id travels as the payId query parameter, so payment 42 gives a GET on
        // v1.0/Kiosk/Payment/Info with payId set to 42.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Info")
            .Query("payId", paymentId);

        var response = await HttpClient.GetAsync(url, token);

        return (await response.ReadJsonAsync<Payment>(token));
    }

    public async Task<PaymentsResponse> GeveldeNixsByTransactionAsync(string transactionId, CancellationToken token)
    {
        // Looks up every payment of one transaction through the v2.0 GetAllZip route, with the
        // transaction id as a query parameter.
        var url = UriBuilderExtensions.GetUrl("v2.0/Kiosk/Payment/Info/GetAllZip")
            .Query("transactionId", transactionId);

        var response = await HttpClient.GetAsync(url, token);
        // The body is deserialized as a JSON byte array holding the archived result, not as the
        // PaymentsResponse itself.
        var bytes = await response.ReadJsonAsync<byte[]>(token);

        // ArchiverSerializer.ExtractObject rebuilds the PaymentsResponse from those bytes.
        return ArchiverSerializer.ExtractObject<PaymentsResponse>(bytes);
    }

    public async Task<IEnumerable<PaymentReceipt>?> GeveldeNixReceiptsAsync(IEnumerable<long> paymentIds, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v2.0/Kiosk/Payment/Receipt");
        // The whole id sequence is posted as one JSON array, and an empty sequence still produces
        // a request.
        var response = await HttpClient.PostAsJsonAsync(url, paymentIds, token);

        var paymentReceiptResult = await response.ReadJsonAsync<GeveldeNixReceiptsResponse>(token);

        // Only a ResponseCode of exactly 100 yields the receipts; any other code makes the method
        // return null, so callers must handle null.
        if (paymentReceiptResult.ResponseCode == (int)ApiStatusCode.Ok)
        {
            return paymentReceiptResult.PaymentReceipts;
        }

        return null;

    }

    public async Task<ServiceParameters> GetServiceParametersAsync(int serviceId,
        CancellationToken token)
    {
        // Fetches the parameters of one service, identified by its integer id in the serviceId
        // query parameter.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/ServiceParameters")
            .Query("serviceId", serviceId);

        var response = await HttpClient.GetAsync(url, token);

        return await response.ReadJsonAsync<ServiceParameters>(token);
    }



    public async Task<IEnumerable<Payment>> GeveldeNixsByBatchIdAsync(int paymentBatchId,
        CancellationToken token)
    {
        // The same v1.0/Kiosk/Payment/Batch route serves both reading a batch here with GET and
        // saving one in SavePaymentsAsync with POST.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Batch")
            .Query("paymentBatchId", paymentBatchId);

        var response = await HttpClient.GetAsync(url, token);
        return await response.ReadJsonAsync<IEnumerable<Payment>>(token);
    }

    public async Task<int> SavePaymentsAsync(PaymentBatch payments,
        CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Batch");
        var response = await HttpClient.PostAsJsonAsync(url, payments, token);
        // The reply body is read as a single JSON int and returned unchanged.
        return await response.ReadJsonAsync<int>(token);
    }

    public async Task<OutStartNcpArgs> StartNcpAsync(InStartNcpArgs startNcp, CancellationToken token)
    {
        // Non-cash payment start and confirm share the v1.0/Kiosk/Payment/Ncp prefix, and each
        // reads its own Out type from the response body.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Ncp/StartNcp");
        var response = await HttpClient.PostAsJsonAsync(url, startNcp, token);

        return await response.ReadJsonAsync<OutStartNcpArgs>(token);
    }

    public async Task<OutConfirmNcpArgs> ConfirmNcpAsync(InConfirmNcpArgs startNcp, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Ncp/ConfirmNcp");
        var response = await HttpClient.PostAsJsonAsync(url, startNcp, token);

        return await response.ReadJsonAsync<OutConfirmNcpArgs>(token);
    }

    public async Task PingAsync(CancellationToken token)
    {
        // Ping uses the Update route rather than a Payment one; only a success status matters, and
        // the body is never read.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Update/Ping");
        var response = await HttpClient.GetAsync(url, token);
        response.EnsureSuccessStatusCode();
    }

    public async Task SendNotificationAsync(PaymentNotification notification, CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/SendPaymentNotification");
        // Behaves like SendPaymentAsync: a JSON body, no return value, and HttpRequestException on
        // a non-success status.
        var response = await HttpClient.PostAsJsonAsync(url, notification, token);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Получить чек об открывании кассеты
    /// </summary>
    public async Task<string> GetEncashmentCheckAsync(long cassetteId, CancellationToken token)
    {
        // The cassette id goes in the query string, and the check comes back as a single JSON
        // string.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/EncashmentCheck")
            .Query("cassetteId", cassetteId);

        var response = await HttpClient.GetAsync(url, token);
        return await response.ReadJsonAsync<string>(token);
    }

    public async Task<KioskApiResult<VerificationCheckDataResult>?> StartServiceVerificationAsync(
        List<UserServiceVerification> verificationServices, CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Verification/Services");
        // The list is wrapped in a UserVerificationRequest, and the base PostAndCheckResponseAsync
        // posts it and returns the nullable KioskApiResult; the null third argument is passed
        // through as given.
        var result = await PostAndCheckResponseAsync<VerificationCheckDataResult, UserVerificationRequest>(url,
            new UserVerificationRequest
            {
                UserServiceVerifications = verificationServices
            }, null, token);
        return result;
    }

    public async Task<KioskApiResult<VerificationFieldsToFillResponse>?> GetFieldsToFillAsync(long verificationId,
        int verificationTypeId, VerificationFields fields,
        CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Verification/FieldsToFill");
        // The three arguments are packed into one VerificationFieldsToFillRequest, so the server
        // receives them as a single JSON object.
        var result = await PostAndCheckResponseAsync<
            VerificationFieldsToFillResponse,
            VerificationFieldsToFillRequest>(url,
            new VerificationFieldsToFillRequest
            {
                VerificationId = verificationId,
                VerificationTypeId = verificationTypeId,
                Fields = fields
            },
                null, token);
        return result;
    }


    public async Task<KioskApiResult<VerificationValidateFieldsResponse>?> VerificationValidateFieldsAsync(
        long? verificationId, IEnumerable<Property>? properties, VerificationFields fields, CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Verification/ValidateFields");

        // Both verificationId and properties may be null and are set on the request as given,
        // alongside the fields.
        var result = await PostAndCheckResponseAsync<
            VerificationValidateFieldsResponse,
            VerificationValidateFieldsRequest>(url,
            new VerificationValidateFieldsRequest
            {
                VerificationId = verificationId,
                Properties = properties,
                Fields = fields
            },
                null, token);
        return result;
    }



    public async Task<KioskApiResult<VerificationLiveFieldsResponse>?> VerificationLiveFieldsAsync(
        long? verificationId,
        ICollection<Property>? properties, string key, string filter,
        CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Verification/LiveFields");

        // Key and filter are sent together with the verification id and properties, using the same
        // base helper and null argument as the other verification methods.
        var result = await PostAndCheckResponseAsync<
            VerificationLiveFieldsResponse,
            VerificationLiveFieldsRequest>(url,
            new VerificationLiveFieldsRequest
            {
                VerificationId = verificationId,
                Properties = properties,
                Key = key,
                Filter = filter,
            },
                null, token);
        return result;
    }

    /// <summary>
    /// Получить статус заказа
    /// </summary>
    public async Task<PaymentStatusResponse> GeveldeNixStatusAsync(long paymentId,
        CancellationToken token)
    {
        // Unlike the other lookups, the status is fetched by POST on a lower-case v1.1 route, with
        // the id wrapped in a PaymentIdRequest body instead of a query parameter.
        var url = UriBuilderExtensions.GetUrl("v1.1/kiosk/client/payment/status");
        PaymentIdRequest request = new PaymentIdRequest() { PaymentId = paymentId };
        var response = await HttpClient.PostAsJsonAsync(url, request, token);
        return await response.ReadJsonAsync<PaymentStatusResponse>(token);
    }

    public async Task<CardData> GetCardNumberFromTokenAsync(long payId, string token, CancellationToken cancellationToken)
    {
        // Both payId and the card token are sent as query parameters; because the parameter named
        // token is the card token, cancellation uses cancellationToken.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken")
            .Query("payId", payId)
            .Query("token", token);
        var response = await HttpClient.GetAsync(url, cancellationToken);
        // A non-success status throws before the CardData body is read, and the template and payer
        // lookups below follow the same order.
        response.EnsureSuccessStatusCode();
        return await response.ReadJsonAsync<CardData>(cancellationToken);
    }

    public async Task<PaymentTemplateInfo> GeveldeNixTemplateAsync(long payId, string data,
        CancellationToken cancellationToken = default)
    {
        // The template lookup uses the v2.0 route and passes data as a query parameter next to
        // payId.
        var url = UriBuilderExtensions.GetUrl("v2.0/Kiosk/Payment/Bank/GeveldeNixTemplate")
            .Query("payId", payId)
            .Query("data", data);
        var response = await HttpClient.GetAsync(url, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.ReadJsonAsync<PaymentTemplateInfo>(cancellationToken);
    }


    public async Task<PayerInfo> GetPayerInfoByPhoneNumberAsync(long payId, string phoneNumber,
        CancellationToken cancellationToken = default)
    {
        // The phone number goes into the query string exactly as the caller supplies it, because
        // no formatting happens here.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payment/Bank/GetPayerInfoByPhoneNumber")
            .Query("payId", payId)
            .Query("phoneNumber", phoneNumber);
        var response = await HttpClient.GetAsync(url, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.ReadJsonAsync<PayerInfo>(cancellationToken);
    }
}
