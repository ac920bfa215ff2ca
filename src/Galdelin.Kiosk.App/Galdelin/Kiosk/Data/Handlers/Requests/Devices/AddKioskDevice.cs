/*
 * A MediatR request, answered with a bool, that describes one attached device by type, model,
 * serial and description, plus an optional extra parameter string.
 */
using Galdelin.Kiosk.Data.Enums;

using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Devices;

public class AddKioskDevice : IRequest<bool>
{
    public DeviceType DeviceType { get; }
    public string DeviceModel { get; }
    public string DeviceSerial { get; }
    public string DeviceDescription { get; }
    /// <summary>
    /// This flag is false when the constructor argument is omitted, and ExtraParams is likewise
    /// null when omitted.
    /// </summary>
    public bool CheckLastNonEmptySerialNumber { get; }
    public string ExtraParams { get; }

    public AddKioskDevice(DeviceType deviceType, string deviceModel, string deviceSerial = null, string deviceDescription = null, bool checkLastNonEmptySerialNumber = false, string extraParams = null)
    {
        DeviceType = deviceType;
        DeviceModel = deviceModel;
        DeviceSerial = deviceSerial;
        DeviceDescription = deviceDescription;
        CheckLastNonEmptySerialNumber = checkLastNonEmptySerialNumber;
        ExtraParams = extraParams;
    }
}
