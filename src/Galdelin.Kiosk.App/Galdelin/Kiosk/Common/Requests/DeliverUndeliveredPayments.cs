/*
 * The request to upload every payment not yet sent to the processing server at once, outside the
 * payments sender's 10-second loop; PaymentsSender handles it.
 */
using MediatR;

namespace Galdelin.Kiosk.Common.Requests
{
    public class DeliverUndeliveredPayments : IRequest
    {
    }
}
