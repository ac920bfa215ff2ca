/*
 * A Unit-returning MediatR request that hands a whole Payment model object, by reference, to its
 * handler.
 */
using Galdelin.Kiosk.Data.Model.Payments;

using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class OpenPayment : IRequest<Unit>
    {
        public Payment Payment { get; }

		public OpenPayment(Payment payment)
		{
			Payment = payment;
		}
    }
}
