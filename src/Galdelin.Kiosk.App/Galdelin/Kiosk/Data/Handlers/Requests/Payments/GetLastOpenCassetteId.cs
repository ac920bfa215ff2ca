/*
 * Asks for the id of the cassette that is open now.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetLastOpenCassetteId : IRequest<long>
{
}
