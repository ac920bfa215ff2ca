/*
 * Counts the payment notifications not sent yet.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetNotSenveldeNixNotificationsCount : IRequest<int>
{
}
