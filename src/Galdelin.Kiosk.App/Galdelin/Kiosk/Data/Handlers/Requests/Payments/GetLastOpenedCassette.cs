/*
 * Asks for the cassette opened last.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetLastOpenedCassette : IRequest<Cassette>
{
}
