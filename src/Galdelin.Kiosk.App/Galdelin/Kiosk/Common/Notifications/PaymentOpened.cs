/*
 * Published when a payment has been opened in the local database.
 */
using MediatR;

namespace Galdelin.Kiosk.Common.Notifications
{
    public class PaymentOpened(long paymentId, int serviceId) : INotification
    {
        public long PaymentId { get; } = paymentId;

        public int ServiceId { get; } = serviceId;
    }
}
