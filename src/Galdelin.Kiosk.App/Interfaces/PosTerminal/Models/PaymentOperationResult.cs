/*
 * Outcome of a card terminal purchase or confirmation: whether it was cancelled, and the
 * PurchaseResultCode as a number.
 */
namespace Interfaces.PosTerminal.Models
{
    public class PaymentOperationResult
    {
        public PaymentOperationResult(bool isCanceled, int resultCode)
        {
            IsCanceled = isCanceled;
            ResultCode = resultCode;
        }

        public bool IsCanceled { get; }

        public int ResultCode { get; }
    }
}
