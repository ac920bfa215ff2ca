/*
 * Stores a receipt notification of a payment to be sent later.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class CreatePaymentNotification : IRequest<Unit>
{
    public PaymentNotification Notification { get; }

    public CreatePaymentNotification(PaymentNotification notification)
    {
        Notification = notification;
    }
}
