/*
 * Serves the kiosk device requests by passing each request's fields unchanged to
 * KioskDevicesRepository. These requests list the devices ready to send, mark ids as sent, add a
 * device with or without a filter, set the removal time for a device type, and delete all devices.
 * The handler keeps no state of its own apart from the repository. Every rule about which devices
 * count as ready, duplicates or filtering lives in the repository calls.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Devices;

public class KioskDevicesHandler : IRequestHandler<GetKioskDevicesReadyToSend, List<KioskDevice>>,
    IRequestHandler<MarkKioskDevicesAsSent, Unit>,
    IRequestHandler<AddKioskDevice, bool>,
    IRequestHandler<SetDeviceTimeRemove, Unit>,
    IRequestHandler<AddKioskDeviceWithFilter, (bool, int)>,
    IRequestHandler<DeleteAllKioskDevices>,
    IRequestHandler<DeleteAllKioskDevices, Unit>
{
    private readonly KioskDevicesRepository _kioskDevicesRepository;

    public KioskDevicesHandler(KioskDevicesRepository kioskDevicesRepository)
    {
        _kioskDevicesRepository = kioskDevicesRepository;
    }

    /// <summary>
    /// Returns the repository task directly without awaiting it, so exceptions surface when the
    /// caller awaits.
    /// </summary>
    public Task<List<KioskDevice>> Handle(GetKioskDevicesReadyToSend request,
        CancellationToken cancellationToken)
    {
        return _kioskDevicesRepository.GetReadyToSendAsync(cancellationToken);
    }

    /// <summary>
    /// Unit.Value is returned only to fit MediatR's result-typed handler signature; nothing is read
    /// from the mark call.
    /// </summary>
    public async Task<Unit> Handle(MarkKioskDevicesAsSent request, CancellationToken cancellationToken)
    {
        await _kioskDevicesRepository.MarkAsSendAsync(request.Ids, cancellationToken);
        return Unit.Value;
    }

    public async Task<bool> Handle(AddKioskDevice request, CancellationToken cancellationToken)
    {
        var result = await _kioskDevicesRepository.AddToKioskDevicesAsync(request.DeviceType,
            request.DeviceModel,
            request.DeviceSerial,
            request.DeviceDescription,
            request.CheckLastNonEmptySerialNumber,
            request.ExtraParams,
            cancellationToken);
        return result;
    }

    public async Task<Unit> Handle(SetDeviceTimeRemove request, CancellationToken cancellationToken)
    {
        await _kioskDevicesRepository.SetTimeRemoveAsync(request.DeviceType, cancellationToken);
        return Unit.Value;
    }

    /// <summary>
    /// Same call as AddKioskDevice, but FilterType is also passed after the cancellation token. The
    /// repository's (bool, int) pair is returned unchanged.
    /// </summary>
    public async Task<(bool, int)> Handle(AddKioskDeviceWithFilter request, CancellationToken cancellationToken)
    {
        var result = await _kioskDevicesRepository.AddToKioskDevicesAsync(request.DeviceType,
            request.DeviceModel,
            request.DeviceSerial,
            request.DeviceDescription,
            request.CheckLastNonEmptySerialNumber,
            request.ExtraParams,
            cancellationToken,
            request.FilterType);
        return result;
    }

    /// <summary>
    /// Used by AfterNewKioskRegistrationHandler to empty the device table after a new registration.
    /// </summary>
    public async Task<Unit> Handle(DeleteAllKioskDevices request, CancellationToken cancellationToken)
    {
        await _kioskDevicesRepository.DeleteAllKioskDevicesAsync(cancellationToken);
        return Unit.Value;
    }
}
