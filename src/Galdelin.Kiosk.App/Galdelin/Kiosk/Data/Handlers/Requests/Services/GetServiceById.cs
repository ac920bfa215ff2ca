/*
 * Asks for the service with the given id.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceById : IRequest<Service?>
{
    public int Id { get; }

    public GetServiceById(int id)
    {
        Id = id;
    }
}
