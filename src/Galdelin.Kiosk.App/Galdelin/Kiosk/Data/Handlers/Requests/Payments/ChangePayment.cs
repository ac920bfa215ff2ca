/*
 * Sets the status and the three amounts of a payment that is still open.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class ChangePayment : IRequest<Unit>
{
    public long PayId { get; }

    public PaymentStatus? Status { get; }

    public decimal CashAmount { get; }

    public decimal PayAmount { get; }

    public decimal CommissionAmount { get; }

    public ChangePayment(long payId, PaymentStatus? status, decimal cashAmount, decimal payAmount, decimal commissionAmount)
    {
        PayId = payId;
        Status = status;
        CashAmount = cashAmount;
        PayAmount = payAmount;
        CommissionAmount = commissionAmount;
    }
}
