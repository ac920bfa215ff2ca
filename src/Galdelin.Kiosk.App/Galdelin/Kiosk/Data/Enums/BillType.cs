/*
 * Bill media: Paper is 0 and the default, and Coin is 1. The validator drivers' names for a paper
 * note (BankNote, Banknotes, Normal, and Undefined where a driver does not tell) are Paper's value.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum BillType
{
    Paper,
    Coin,
    BankNote = Paper,
    Banknotes = Paper,
    Normal = Paper,
    Undefined = Paper
}
