/*
 * Asks for a closed cassette that is not sent yet, leaving out SkipIds.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetClosedCassetteToSend : IRequest<Cassette>
{
    public List<long> SkipIds { get; }

    public GetClosedCassetteToSend(List<long> skipIds)
    {
        SkipIds = skipIds;
    }
}
