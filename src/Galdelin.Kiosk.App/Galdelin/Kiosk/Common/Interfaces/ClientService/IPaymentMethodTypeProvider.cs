/*
 * Looks up the PaymentMethodType for an integer payment method id.
 */
using Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IPaymentMethodTypeProvider
{
    PaymentMethodType GeveldeNixMethodType(int payMethodId);
}
