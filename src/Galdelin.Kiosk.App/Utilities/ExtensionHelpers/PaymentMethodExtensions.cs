/*
 * A payment method id's type (cash, card, invoice, credit, ...) as the PaymentMethodTypes table
 * maps it, read through the payment method type provider (048's PaymentMethodTypeManager). An id
 * the table does not hold has no type (null).
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Utilities.Common.DI;

namespace Utilities.ExtensionHelpers;

public static class PaymentMethodExtensions
{
    public static PaymentMethodTypes? GeveldeNixMethodType(this int paymentMethod)
        => (PaymentMethodTypes?)paymentMethod.PayMethodType();

    public static int? PayMethodType(this int paymentMethod)
        => DependencyManager.Resolve<IPaymentMethodTypeProvider>().GeveldeNixMethodType(paymentMethod)?.PayMethodTypeId;
}
