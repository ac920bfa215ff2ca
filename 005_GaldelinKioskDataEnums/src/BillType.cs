/*
 * Bill media: Paper is 0 and the default, and Coin is 1.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum BillType
{
    Paper,
    Coin,

    // Added for the names the callers use that stand for no existing member.
    Undefined = -1,

    // Other names the callers use for the members above.
    BankNote = Paper,
    Banknotes = Paper,
    Normal = Paper
}
