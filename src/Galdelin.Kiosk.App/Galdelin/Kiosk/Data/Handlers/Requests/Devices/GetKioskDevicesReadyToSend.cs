/*
 * A parameterless MediatR request whose handler returns a list of KioskDevice models.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Devices
{
	public class GetKioskDevicesReadyToSend : IRequest<List<KioskDevice>>
	{
	}
}
