/*
 * Asks for the services the search may find; with IsCart, only those that may go into the cart.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetSearchableServices : IRequest<IReadOnlyCollection<Service>>
{
    public bool IsCart { get; }

    public GetSearchableServices(bool isCart = false)
    {
        IsCart = isCart;
    }
}
