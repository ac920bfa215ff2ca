/*
 * Published when the client's services context has been cleared, so that the UI returns to its
 * default page and forgets the finished payment.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class ClearServicesContextRequest : INotification
{
}
