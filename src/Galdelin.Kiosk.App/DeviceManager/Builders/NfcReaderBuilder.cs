/*
 * Opens the NFC reader and keeps the kiosk device list in step with it. A successful open while
 * the reader is enabled adds the reader with its model and serial, and a failed open while enabled
 * records a removal time.
 */
using SettingsConfig;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.Nfc;

namespace DeviceManager.Builders;

public class NfcReaderBuilder(
    INfcReader nfcReader,
    SettingsManager settingsManager,
    IDBKioskDeviceManager dBKioskDeviceManager
)
    : IAutoSearchDeviceBuilder<INfcReader>
{
    public bool IsBusy => false;
    public bool IsEnabled => settingsManager.Settings.DeviceSettings.UseNfcReader;
    public INfcReader Device { get; } = nfcReader;
    public DeviceType DeviceType => DeviceType.NfcTerminal;
    public EventSource EventSource => EventSource.NfcTerminal;

    public bool Open()
    {
        // The device is opened even when the setting disables it; the result is then false either
        // way.
        bool isOpened = Device.Open();

        if (IsEnabled && isOpened)
        {
            dBKioskDeviceManager.AddToKioskDevices(DeviceType, Device.GetModel(), Device.GetSerial(),
                DeviceType.ToString());
        }

        if (IsEnabled && isOpened is not true)
            dBKioskDeviceManager.SetTimeRemove(DeviceType);

        // Success needs both the enabled setting and an opened device.
        return IsEnabled && isOpened;
    }

    /// <summary>
    /// Same steps as Open, but the database calls are awaited and receive the token.
    /// </summary>
    public async Task<bool> OpenAsync(CancellationToken token = new CancellationToken())
    {
        bool isOpened = Device.Open();

        if (IsEnabled && isOpened)
        {
            await dBKioskDeviceManager.AddToKioskDevicesAsync(DeviceType, Device.GetModel(), Device.GetSerial(),
                DeviceType.ToString(), cancellationToken: token);
        }

        if (IsEnabled && isOpened is not true)
            await dBKioskDeviceManager.SetTimeRemoveAsync(DeviceType, token);

        return IsEnabled && isOpened;
    }

    public void Dispose()
    {
        Close();
    }

    public void Close()
    {
        Device.Close();
    }

    /// <summary>
    /// Runs synchronously and ignores the token.
    /// </summary>
    public async Task CloseAsync(CancellationToken token = new CancellationToken())
    {
        Device.Close();
    }
}
