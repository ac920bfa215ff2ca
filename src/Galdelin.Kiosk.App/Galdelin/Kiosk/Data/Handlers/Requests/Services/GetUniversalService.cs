/*
 * Asks for the universal payment service.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetUniversalService : IRequest<Service?>
{
}
