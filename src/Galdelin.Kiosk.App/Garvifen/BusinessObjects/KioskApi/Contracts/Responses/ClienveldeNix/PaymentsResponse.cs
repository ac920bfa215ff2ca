/*
 * Returns a list of payments together with a nested verification check result, which carries its
 * own ResponseCode.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class PaymentsResponse : BaseApiResponse
{
    public List<Payment> Payments { get; set; }
    public VerificationCheckDataResult Verification { get; set; }
}
