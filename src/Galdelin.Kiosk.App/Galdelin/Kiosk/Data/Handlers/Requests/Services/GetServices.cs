/*
 * Asks for all services; with IsCart, only those that may go into the cart.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServices : IRequest<List<Service>?>
{
    public bool IsCart { get; }

    public GetServices(bool isCart = false)
    {
        IsCart = isCart;
    }
}
