/*
 * Holds the payment method kinds that IsCashMethod treats as cash: Cash and CashDesk.
 */
namespace Galdelin.Kiosk.Data.Enums;

public static class PaymentMethodTypesData
{
    public static readonly HashSet<PaymentMethodTypes> CashTypes = new()
    {
        PaymentMethodTypes.Cash,
        PaymentMethodTypes.CashDesk,
    };
}
