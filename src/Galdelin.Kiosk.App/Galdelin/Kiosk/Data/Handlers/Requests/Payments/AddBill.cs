/*
 * Records an accepted bill on an open payment together with the payment's new totals.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

/// <summary>
/// MediatR request answering Unit; the constructor only copies its nine arguments into get-only
/// properties, so the amounts arrive exactly as the caller computed them, with nothing derived
/// here.
/// </summary>
public class AddBill : IRequest<Unit>
{
    public long PayId { get; }

    public long? ParentPayId { get; }

    public decimal Denomination { get; }

    public decimal CashAmount { get; }

    public decimal PayAmount { get; }

    public decimal CommAmount { get; }

    public BillType BillType { get; }

    /// <summary>
    /// Stays null unless the caller passes a count, so null and zero stay distinct.
    /// </summary>
    public int? UnsuccessfulTries { get; }

    /// <summary>
    /// Defaults to false; only callers passing true set it.
    /// </summary>
    public bool Fake { get; }

    public AddBill(long payId, long? parentPayId, decimal denomination, decimal cashAmount, decimal payAmount, decimal commAmount, BillType billType, int? unsuccessfulTries = null, bool fake = false)
    {
        PayId = payId;
        ParentPayId = parentPayId;
        Denomination = denomination;
        CashAmount = cashAmount;
        PayAmount = payAmount;
        CommAmount = commAmount;
        BillType = billType;
        UnsuccessfulTries = unsuccessfulTries;
        Fake = fake;
    }
}
