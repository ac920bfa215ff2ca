/*
 * A MediatR request with no response value that names one payment notification by Id.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class MarkPaymentNotificationAsSent : IRequest
	{
		public long Id { get; }

		public MarkPaymentNotificationAsSent(long id)
		{
			Id = id;
		}
	}
}
