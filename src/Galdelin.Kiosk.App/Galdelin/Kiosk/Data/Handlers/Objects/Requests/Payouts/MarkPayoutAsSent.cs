/*
 * Marks a payout as sent.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payouts;

public class MarkPayoutAsSent : IRequest<Unit>
{
    public long Id { get; }

    public MarkPayoutAsSent(long id)
    {
        Id = id;
    }
}
