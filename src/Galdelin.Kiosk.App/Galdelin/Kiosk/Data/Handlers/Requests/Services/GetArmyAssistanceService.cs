/*
 * Asks for the army assistance service.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetArmyAssistanceService : IRequest<Service?>
{
}
