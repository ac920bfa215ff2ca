/*
 * Blocking client for the customer personal account, covering login, registration and password
 * recovery, the profile, paid payments and payment templates. Every call returns a KioskApiResult,
 * typed when it carries a response body, so callers check that result for the outcome.
 * Registration and password recovery each take two steps: a phone-number request starts them and a
 * matching Finish request completes them. Calls such as GetClient and GeveldeNixs take no account
 * argument, so which account they serve comes from state the implementation holds after Login.
 */
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

namespace Interfaces.Network.Clients
{
    public interface IPersonalAreaService
    {

        KioskApiResult Login(LoginRequest loginRequestModel);

        KioskApiResult Register(PhoneNumberRequest request);

        KioskApiResult ForgotPassword(PhoneNumberRequest request);

        KioskApiResult RegisterFinish(RegisterFinishRequest registerFinishRequest);

        KioskApiResult ForgotPasswordFinish(ForgotPasswordFinishRequest forgotPasswordFinishRequest);

        KioskApiResult<ClientResponse> GetClient();

        KioskApiResult EditClient(EditClientRequest clientDataRequest);

        KioskApiResult ChangePassword(ChangePasswordRequest changePasswordRequest);

        KioskApiResult<PaidPaymentsResponse> GeveldeNixs();

        KioskApiResult<PaidKoshikPaymentsResponse> GetKoshikPaidPayments();

        KioskApiResult<KoshikCodesResponse> GetKoshikPaymentCodes();

        KioskApiResult<PaymentStatusResponse> PaymentStatus(PaymentIdRequest request);

        /// <summary>
        /// Payments and templates use separate id request types: PaymentIdRequest for a paid
        /// payment and PaymentTemplateIdRequest for a template.
        /// </summary>
        KioskApiResult SavePaymentAsTemplate(PaymentIdRequest request);

        KioskApiResult<GeveldeNixTemplateResponse> GeveldeNixTemplate(PaymentTemplateIdRequest request);

        KioskApiResult<GetAllPaymentTemplatesResponse> GeveldeNixsTemplatesAll(bool multiple);

        KioskApiResult CreatePaymentTemplate(CreatePaymentTemplateRequest templatesRequest);

        KioskApiResult UpdatePaymentTemplate(UpdatePaymentTemplateRequest updateTemplateRequest);

        KioskApiResult DeletePaymentTemplate(PaymentTemplateIdRequest request);
    }
}
