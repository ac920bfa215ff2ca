/*
 * Asks for the payout Id, or for a closed unsent payout other than SkipIds.
 */
using Galdelin.Kiosk.Data.Model.Payouts;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payouts;

public class GetPayoutToSend : IRequest<Payout?>
{
    public long? Id { get; }

    public List<long>? SkipIds { get; }

    public GetPayoutToSend(long? id = null, List<long>? skipIds = null)
    {
        Id = id;
        SkipIds = skipIds ?? [];
    }
}
