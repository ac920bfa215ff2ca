/*
 * Bill media: Paper is 0 and the default, and Coin is 1.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum BillType
{
    Paper,
    Coin
}
