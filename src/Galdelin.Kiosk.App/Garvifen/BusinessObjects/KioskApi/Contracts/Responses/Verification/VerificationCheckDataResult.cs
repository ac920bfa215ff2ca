/*
 * Result of a verification check: the verification id, whether verification is allowed, a total
 * payment ceiling, an error message, and collections of verified services, available methods and
 * category limits.
 */
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

public class VerificationCheckDataResult : BaseApiResponse
{
    public long VerificationId { get; set; }
    public bool VerificationAllowed { get; set; }
    public decimal TotalPayMax { get; set; }
    public bool DontValidateAfterComplete { get; set; }
    public string ErrorMessage { get; set; }
    public ICollection<VerifiedUserService> VerifiedServices { get; set; }
    public ICollection<VerificationMethod> VerificationMethods { get; set; }
    public ICollection<VerificationLimitGroup> CategoriesLimits { get; set; }
}
