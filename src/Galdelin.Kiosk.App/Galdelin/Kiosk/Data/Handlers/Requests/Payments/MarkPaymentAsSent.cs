/*
 * A MediatR request with no response value that names one payment by Id.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class MarkPaymentAsSent : IRequest
	{
		public long Id { get; }

		public MarkPaymentAsSent(long id)
		{
			Id = id;
		}
	}
}
