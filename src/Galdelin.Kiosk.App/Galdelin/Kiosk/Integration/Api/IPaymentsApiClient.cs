/*
 * Client contract for payment traffic with the back-office server: sending and fetching payments,
 * cassette open and close, validation, receipts, service parameters, batch saving, the Ncp start
 * and confirm pair, notifications, verification and card or payer lookups. Most methods need an
 * explicit cancellation token; the verification calls and the last three methods let it default.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IPaymentsApiClient
    {
        Task SendPaymentAsync(Payment payment, CancellationToken token);

        Task OpenCassetteAsync(Cassette cassette, CancellationToken token);

        Task CloseCassetteAsync(Cassette cassette, CancellationToken token);

        /// <summary>
        /// Validation takes and returns dedicated argument objects rather than a Payment.
        /// </summary>
        Task<OutValidateArgs> ValidateAsync(InValidateArgs validateArgs, CancellationToken token);

        Task<Payment> GeveldeNixAsync(long paymentId, CancellationToken token);

        Task<PaymentsResponse> GeveldeNixsByTransactionAsync(string transactionId, CancellationToken token);

        Task<IEnumerable<PaymentReceipt>> GeveldeNixReceiptsAsync(IEnumerable<long> paymentIds, CancellationToken token);

        Task<ServiceParameters> GetServiceParametersAsync(int serviceId, CancellationToken token);

        /// <summary>
        /// Batch ids are int here, while payment ids elsewhere in this interface are long.
        /// </summary>
        Task<IEnumerable<Payment>> GeveldeNixsByBatchIdAsync(int paymentBatchId, CancellationToken token);

        Task<int> SavePaymentsAsync(PaymentBatch payments, CancellationToken token);

        /// <summary>
        /// Start and confirm each have their own in and out argument types.
        /// </summary>
        Task<OutStartNcpArgs> StartNcpAsync(InStartNcpArgs startNcp, CancellationToken token);

        Task<OutConfirmNcpArgs> ConfirmNcpAsync(InConfirmNcpArgs startNcp, CancellationToken token);

        Task PingAsync(CancellationToken token);

        Task SendNotificationAsync(PaymentNotification notification, CancellationToken token);

        Task<string> GetEncashmentCheckAsync(long cassetteId, CancellationToken token);

        /// <summary>
        /// Verification results are wrapped in KioskApiResult, unlike most other methods, which
        /// return their data directly.
        /// </summary>
        Task<KioskApiResult<VerificationCheckDataResult>> StartServiceVerificationAsync(
            List<UserServiceVerification> verificationServices, CancellationToken token = default);

        /// <summary>
        /// Here verificationId is a required long, while the next two methods accept null for it.
        /// </summary>
        Task<KioskApiResult<VerificationFieldsToFillResponse>> GetFieldsToFillAsync(
            long verificationId, int verificationTypeId, Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification.VerificationFields fields,
            CancellationToken token = default);

        /// <summary>
        /// This method takes any sequence of properties, while VerificationLiveFieldsAsync requires
        /// an ICollection plus a key and a filter string.
        /// </summary>
        Task<KioskApiResult<VerificationValidateFieldsResponse>> VerificationValidateFieldsAsync(
            long? verificationId,
            IEnumerable<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties,
            Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification.VerificationFields fields,
            CancellationToken token = default);

        Task<KioskApiResult<VerificationLiveFieldsResponse>> VerificationLiveFieldsAsync(
            long? verificationId,
            ICollection<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties,
            string key,
            string filter,
            CancellationToken token = default);

        Task<PaymentStatusResponse> GeveldeNixStatusAsync(long paymentId, CancellationToken token);

        /// <summary>
        /// The string named token is data sent to the server; cancellation uses the separate
        /// cancellationToken.
        /// </summary>
        Task<CardData> GetCardNumberFromTokenAsync(long payId, string token, CancellationToken cancellationToken);

        Task AddClientToPaymentByPhoneAsync(ClientByPhoneDto info, CancellationToken token = default);

        /// <summary>
        /// The template and payer lookups both key on the payment id plus a string: free data here,
        /// a phone number below.
        /// </summary>
        Task<PaymentTemplateInfo> GeveldeNixTemplateAsync(long payId, string data, CancellationToken cancellationToken = default);

        Task<PayerInfo> GetPayerInfoByPhoneNumberAsync(long payId, string phoneNumber, CancellationToken cancellationToken = default);
    }
}
