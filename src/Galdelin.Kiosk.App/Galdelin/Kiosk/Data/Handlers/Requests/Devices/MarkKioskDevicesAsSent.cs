/*
 * A MediatR request with no response value that names kiosk devices by their int ids.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;

using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Devices
{
	public class MarkKioskDevicesAsSent : IRequest
	{
		public int[] Ids { get; }

        public MarkKioskDevicesAsSent(int[] ids)
        {
			Ids = ids;
		}
	}
}
