/*
 * Asks for the service groups to show.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceGroups : IRequest<List<ServiceGroup>?>
{
}
