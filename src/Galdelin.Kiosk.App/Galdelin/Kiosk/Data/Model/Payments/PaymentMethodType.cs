/*
 * Maps the PaymentMethodTypes table: which payment method belongs to which method type, as the
 * processing server sends them.
 */
namespace Galdelin.Kiosk.Data.Model.Payments;

public class PaymentMethodType
{
    public int PayMethodId { get; set; }

    public int PayMethodTypeId { get; set; }

    public bool IsPaymentMethodVerified { get; set; }

    public int PaymentMethod { get; set; }
}
