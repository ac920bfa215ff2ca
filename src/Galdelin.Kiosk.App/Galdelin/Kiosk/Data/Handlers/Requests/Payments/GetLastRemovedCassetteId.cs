/*
 * Asks for the id of the cassette removed last.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetLastRemovedCassetteId : IRequest<long?>
{
}
