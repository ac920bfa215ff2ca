/*
 * A MediatR request for a single Payment, identified by its numeric long Id.
 */
using Galdelin.Kiosk.Data.Model.Payments;

using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class GeveldeNixById : IRequest<Payment>
	{
		public long Id { get; }

		public GeveldeNixById(long id)
		{
			Id = id;
		}
	}
}
