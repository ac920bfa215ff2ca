/*
 * Asks for all buttons with their services.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetButtons : IRequest<List<Button>?>
{
}
