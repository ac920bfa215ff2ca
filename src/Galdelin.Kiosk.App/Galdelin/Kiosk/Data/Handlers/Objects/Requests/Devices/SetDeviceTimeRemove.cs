/*
 * Marks the last device of a type as removed now.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;

public class SetDeviceTimeRemove : IRequest<Unit>
{
    public DeviceType DeviceType { get; }

    public SetDeviceTimeRemove(DeviceType deviceType)
    {
        DeviceType = deviceType;
    }
}
