/*
 * Asks for the unsent payments whose times lie in the future.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class GeveldeNixsWithBrokenOpenTime : IRequest<List<Payment>>
{
}
