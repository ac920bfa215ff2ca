/*
 * Plain holder tying a payment id to its service, payment method and props string, with optional
 * current maximum and minimum pay amounts that may be null.
 */
namespace Garvifen.BusinessObjects.Verification
{
    public class UserServiceVerification
    {
        public long PayId { get; set; }

        public int ServiceId { get; set; }

        public decimal? CurrentPayMax { get; set; }

        public decimal? CurrentPayMin { get; set; }

        public string PropsStr { get; set; }

        public int PaymentMethodId { get; set; }
    }
}
