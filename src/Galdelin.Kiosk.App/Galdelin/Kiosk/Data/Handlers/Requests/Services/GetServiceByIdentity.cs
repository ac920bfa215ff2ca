/*
 * Asks for the service found by an identity value.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceByIdentity : IRequest<Service?>
{
    public string Identity { get; }

    public GetServiceByIdentity(string identity)
    {
        Identity = identity;
    }
}
