/*
 * Marks a payment as verified for a service and payment method, with an optional overriding pay
 * maximum.
 */
namespace Garvifen.BusinessObjects.Verification
{
    public class VerifiedUserService
    {
        public long PayId { get; set; }
        public int ServiceId { get; set; }
        public int PaymentMethodId { get; set; }

        public decimal? PayMaxOverride { get; set; }
    }
}
