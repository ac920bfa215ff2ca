/*
 * Records a device as AddKioskDevice does, looking only at devices of FilterType; answers whether it was added and its id.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;

public class AddKioskDeviceWithFilter : IRequest<(bool, int DeviceTypeInt)>
{
    public DeviceType DeviceType { get; }

    public string DeviceModel { get; }

    public string DeviceSerial { get; }

    public string DeviceDescription { get; }

    public bool CheckLastNonEmptySerialNumber { get; }

    public string? ExtraParams { get; }

    public DeviceType[] FilterType { get; }

    /// <summary>
    /// Because filterType is a params array, a call that gives no filter types leaves FilterType as
    /// an empty array, not null. Every other argument is stored as given: no check is made here, so
    /// a null model, serial or description reaches the handler unchanged.
    /// </summary>
    public AddKioskDeviceWithFilter(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, bool checkLastNonEmptySerialNumber = false, string? extraParams = null, params DeviceType[] filterType)
    {
        DeviceType = deviceType;
        DeviceModel = deviceModel;
        DeviceSerial = deviceSerial;
        DeviceDescription = deviceDescription;
        CheckLastNonEmptySerialNumber = checkLastNonEmptySerialNumber;
        ExtraParams = extraParams;
        FilterType = filterType;
    }
}
