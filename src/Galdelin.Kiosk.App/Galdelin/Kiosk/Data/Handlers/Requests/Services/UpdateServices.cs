/*
 * Adds or replaces the given services.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

/// <summary>
/// MediatR request answering Unit; the constructor stores the list reference as passed, without
/// copying it.
/// </summary>
public class UpdateServices : IRequest<Unit>
{
    public List<Service> Services { get; }

    public UpdateServices(List<Service> services)
    {
        Services = services;
    }
}
