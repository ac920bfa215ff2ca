/*
 * Deletes every recorded device.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;

public class DeleteAllKioskDevices : IRequest<Unit>
{
}
