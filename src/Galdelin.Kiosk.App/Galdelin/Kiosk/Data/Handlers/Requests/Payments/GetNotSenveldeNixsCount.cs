/*
 * Counts the closed payments not sent yet.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetNotSenveldeNixsCount : IRequest<int>
{
}
