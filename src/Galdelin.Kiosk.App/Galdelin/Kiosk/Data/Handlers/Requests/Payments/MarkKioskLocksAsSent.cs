/*
 * A MediatR request with no response value that names kiosk locks by id; the single-id constructor
 * wraps its value in a one-element array.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class MarkKioskLocksAsSent : IRequest
	{
		public long[] Ids { get; }

		public MarkKioskLocksAsSent(long[] ids)
		{
			Ids = ids;
		}

        public MarkKioskLocksAsSent(long id)
        {
            Ids = new long[] { id }; ;
        }
    }
}
