/*
 * Contract for customer verification and cash-payment limits. GetLimitsAsync fetches a
 * KioskApiResult for a set of client payments. The Handle methods then read either that wrapped
 * response or the bare VerificationCheckDataResult and return a bool for the caller to branch on.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

namespace Interfaces
{
    public interface IVerificationProcess
    {
        /// <summary>
        /// Ограничения при платеже, внесенные наличными
        /// </summary>
        Task<KioskApiResult<VerificationCheckDataResult>> GetLimitsAsync(IEnumerable<IClienveldeNix> clientServices, CancellationToken token = default);
        /// <summary>
        /// Each Handle method has one overload for the wrapped response and one for the unwrapped
        /// result, so callers holding either can pass it directly.
        /// </summary>
        bool HandleIsVerificationAllowed(KioskApiResult<VerificationCheckDataResult> response);
        bool HandleIsVerificationAllowed(VerificationCheckDataResult verification);
        bool HandleSetVerificationLimits(KioskApiResult<VerificationCheckDataResult> response);
        bool HandleSetVerificationLimits(VerificationCheckDataResult verification);
        /// <summary>
        /// Верификация была успешно пройдена.
        /// </summary>
        void Passed();
        bool VerificationForAnExistingPayment { get; }
        bool DontValidateAfterComplete { get; set; }
    }
}
