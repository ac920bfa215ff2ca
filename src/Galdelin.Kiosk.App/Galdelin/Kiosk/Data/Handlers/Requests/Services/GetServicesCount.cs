/*
 * Counts the services.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServicesCount : IRequest<int>
{
}
