/*
 * Asks for the cassette with the given id.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetCassetteById : IRequest<Cassette>
{
    public long Id { get; }

    public GetCassetteById(long id)
    {
        Id = id;
    }
}
