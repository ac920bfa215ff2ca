/*
 * Asks for the cassette removed last.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetLastRemovedCassette : IRequest<Cassette>
{
}
