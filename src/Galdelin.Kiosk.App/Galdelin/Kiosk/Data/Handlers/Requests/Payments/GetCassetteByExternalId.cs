/*
 * Asks for the cassette with the given external id.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetCassetteByExternalId : IRequest<Cassette>
{
    public string ExternalId { get; }

    public GetCassetteByExternalId(string externalId)
    {
        ExternalId = externalId;
    }
}
