/*
 * A Unit-returning MediatR request holding a kiosk lock's long Id, which stays settable after
 * construction.
 */
using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class MarkKioskLockNeedToClose : IRequest<Unit>
    {
        public long Id { get; set; }

		public MarkKioskLockNeedToClose(long id)
		{
			Id = id;
		}
	}
}
