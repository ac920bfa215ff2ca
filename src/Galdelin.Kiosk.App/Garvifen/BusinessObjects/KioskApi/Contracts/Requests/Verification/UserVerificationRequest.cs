/*
 * Request carrying a collection of UserServiceVerification entries to submit for verification.
 */
using Garvifen.BusinessObjects.KioskApi.External;
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;

public class UserVerificationRequest
{
    public ICollection<UserServiceVerification> UserServiceVerifications { get; set; }
}
