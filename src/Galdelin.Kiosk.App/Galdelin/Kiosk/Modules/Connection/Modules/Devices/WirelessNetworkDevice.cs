/*
 * Reports Wi-Fi details for a NetworkManager device over the system D-Bus: after the base refresh,
 * it reads the access point of the active connection and keeps its properties, from which signal
 * strength, network name and mode are served until the next refresh.
 */
using Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System.Threading.Tasks;
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices;

internal class WirelessNetworkDevice : NetworkDevice
{
    private readonly IWireless _wirelessDevice;
    /// <summary>
    /// Holds the properties from the last refresh. It is null when there is no active connection on
    /// an access point, so the getters below fall back to 0 or null.
    /// </summary>
    private AccessPointProperties _accessPointProperties;

    public WirelessNetworkDevice(ILoggerFactory loggerFactory, INetworkManager networkManager, INMDevice device, SettingsManager settingsManager) : base(loggerFactory, networkManager, device, settingsManager)
    {
        _wirelessDevice = Tmds.DBus.Connection.System.CreateProxy<IWireless>("org.freedesktop.NetworkManager", device.ObjectPath);
    }

    protected override async Task UpdatePropertiesAsync()
    {
        await base.UpdatePropertiesAsync();

        // Only a specific object whose path lies under the AccessPoint tree is read as an access
        // point; anything else clears the snapshot.
        if (ActiveConnection != null && ActiveConnection.SpecificObject.ToString().StartsWith("/org/freedesktop/NetworkManager/AccessPoint"))
        {
            var accessPoint = Tmds.DBus.Connection.System.CreateProxy<IAccessPoint>("org.freedesktop.NetworkManager", ActiveConnection.SpecificObject);
            _accessPointProperties = await accessPoint.GetAllAsync();
            return;
        }

        _accessPointProperties = null;
    }

    public override uint SignalQuality => _accessPointProperties?.Strength ?? 0;
    public override string OperatorName => _accessPointProperties?.Ssid;

    /// <summary>
    /// The frequency is shown as reported, and the bitrate is divided by 1000, so 54000 shows as
    /// 54.
    /// </summary>
    public override string Mode => _accessPointProperties == null ? null : $"{_accessPointProperties.Frequency} MHz | {_accessPointProperties.MaxBitrate / 1000} mbit/s";
}
