/*
 * Asks for an opened cassette whose opening is not sent yet, leaving out SkipIds.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetOpenedCassetteToSend : IRequest<Cassette>
{
    public List<long> SkipIds { get; }

    public GetOpenedCassetteToSend(List<long> skipIds)
    {
        SkipIds = skipIds;
    }
}
