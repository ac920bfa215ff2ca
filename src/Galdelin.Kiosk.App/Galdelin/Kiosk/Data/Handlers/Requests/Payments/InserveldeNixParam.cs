/*
 * A Unit-returning MediatR request that carries one Name and Value string pair tied to a payment
 * through PaymentId.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class InserveldeNixParam : IRequest<Unit>
    {
		public InserveldeNixParam(long paymentId, string name, string value)
		{
			PaymentId = paymentId;
			Name = name;
			Value = value;
		}

		public long PaymentId { get; }
		public string Name { get; }
		public string Value { get; }
	}
}
