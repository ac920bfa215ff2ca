/*
 * Result codes of a card terminal purchase: approved, declined by the bank, not performed because
 * of an error, and a terminal that is not ready to take payments.
 */
namespace Interfaces.PosTerminal.Models
{
    public enum PurchaseResultCode
    {
        Success = 0,
        Declined = 1,
        ErrorPurchase = 2,
        PosDeviceIsNotReady = 3
    }
}
