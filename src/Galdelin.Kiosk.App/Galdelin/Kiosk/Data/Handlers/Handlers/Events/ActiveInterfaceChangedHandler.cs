/*
 * Records a newly active network interface. Ethernet and Wi-Fi interfaces are stored as Lan
 * devices and every other type as Internet devices, through the device manager. An event log
 * request is then sent through the mediator. Any exception is logged and swallowed, so a failure
 * never reaches the publisher of the notification.
 */
using System.Net.NetworkInformation;
using Interfaces.DB;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Events;

public class ActiveInterfaceChangedHandler : INotificationHandler<ActiveInterfaceChangedEvent>
{
    private readonly ILogger _logger;
    private readonly IDBKioskDeviceManager _kioskDeviceManager;
    private readonly IMediator _mediator;

    /// <summary>
    /// These are the only types classed as local network; any other NetworkInterfaceType becomes
    /// DeviceType.Internet.
    /// </summary>
    private static readonly NetworkInterfaceType[] LanInterfaces =
    [
        NetworkInterfaceType.Ethernet,
        NetworkInterfaceType.Wireless80211
    ];

    public ActiveInterfaceChangedHandler(ILogger<ActiveInterfaceChangedHandler> logger,
        IDBKioskDeviceManager kioskDeviceManager,
        IMediator mediator)
    {
        _logger = logger;
        _kioskDeviceManager = kioskDeviceManager;
        _mediator = mediator;
    }

    public async Task Handle(ActiveInterfaceChangedEvent notification, CancellationToken cancellationToken)
    {
        try
        {
            // A null notification or interface ends the handler without storing or logging
            // anything.
            if (notification?.Interface is null)
            {
                return;
            }

            var device = notification.Interface;
            _logger.LogInformation($"Активний мережевий інтерфейс: {device.FullName}. Тип: {device.Type}.");
            // The device is stored before the event log is sent, so if storing throws, no log
            // entry is sent.
            await _kioskDeviceManager?.AddToKioskDevicesAsync(LanInterfaces.Contains(device.Type) ? DeviceType.Lan : DeviceType.Internet, device.FullName,
                device.SerialNumber, device.Description, false, null, cancellationToken);

            await _mediator.Send(new AddEventLog(EventSource.Kiosk, EventCode.ActiveNetworkInterface,
                $"type={device.InterfaceType};name={device.FullName.Replace(';', ' ').Replace('=', ' ')};signal_quality={device.SignalQuality};"),
                cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
}
