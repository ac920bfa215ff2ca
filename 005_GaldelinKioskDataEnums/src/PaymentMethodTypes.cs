/*
 * Broad kinds of payment method, numbered 0 to 9. PaymentMethodTypesData counts Cash and CashDesk
 * as cash.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum PaymentMethodTypes
{
    None = 0,
    Cash = 1,
    OtpCard = 2,
    Qr = 3,
    Pos = 4,
    Cashless = 5,
    External = 6,
    Ecom = 7,
    Agent = 8,
    CashDesk = 9
}
