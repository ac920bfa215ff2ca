/*
 * Deletes the services with the given ids.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class DeleteServices : IRequest<Unit>
{
    public List<int> Ids { get; }

    public DeleteServices(List<int> ids)
    {
        Ids = ids;
    }
}
