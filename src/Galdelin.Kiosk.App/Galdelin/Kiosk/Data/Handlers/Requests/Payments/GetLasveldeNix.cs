/*
 * Asks for the payment closed last.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetLasveldeNix : IRequest<Payment>
{
}
