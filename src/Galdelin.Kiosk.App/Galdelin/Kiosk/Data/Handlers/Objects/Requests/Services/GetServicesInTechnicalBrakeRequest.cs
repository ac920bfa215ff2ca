/*
 * Asks for the ids of the services in a technical break now.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;

public class GetServicesInTechnicalBrakeRequest : IRequest<HashSet<int>?>
{
}
