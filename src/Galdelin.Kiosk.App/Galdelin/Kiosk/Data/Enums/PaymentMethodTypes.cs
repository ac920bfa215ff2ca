/*
 * Broad kinds of payment method, numbered 0 to 14. PaymentMethodTypesData counts Cash and CashDesk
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
    CashDesk = 9,

    // Added for the names the callers use that stand for no existing member.
    NFC = 10,
    Coin24 = 11,
    Credit = 12,
    Invoice = 13,
    Terminals = 14,

    // Other names the callers use for the members above.
    Card = Pos,
    CARD = Pos
}
