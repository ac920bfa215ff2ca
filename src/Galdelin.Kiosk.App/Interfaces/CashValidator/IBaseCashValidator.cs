/*
 * The part of a bill validator that every model has: whether it is busy or taking money, and
 * stacking or returning the note held in escrow.
 */
namespace Interfaces.CashValidator
{
    public interface IBaseCashValidator
    {
        bool IsBusy { get; }

        bool IsReceivingMoney { get; }

        void StackBill();

        void ReturnBill();
    }
}
