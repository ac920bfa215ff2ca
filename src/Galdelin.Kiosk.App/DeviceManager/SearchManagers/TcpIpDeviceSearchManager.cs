/*
 * Opens a network card payment terminal at an IP address and port, retrying on failure, and
 * reports when its serial number or address differs from what the kiosk has recorded. The open
 * methods reuse a device that is already initialized. Otherwise they read the last used address
 * from kiosk config, cache it in a static field, call the builder under a retry policy and log
 * success or failure as an event. The search methods take the address from settings, open the
 * terminal, and read its model and serial. They then compare the serial and the address with the
 * stored values, save a new address, and let the builder handle any change. Each public operation
 * has a sync and an async form that follow the same steps.
 */
using System.Diagnostics.CodeAnalysis;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Devices.PosTerminal;
using Interfaces.Device.Builders;
using Interfaces.DB;
using Interfaces.DB.Enums;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using Garvifen.BusinessObjects.Devices;
using Galdelin.Kiosk.Common;
using SettingsConfig;

namespace DeviceManager.SearchManagers;

/// <summary>
/// Static fields here are shared by every instance with the same type argument T, so the cached
/// address and the two flags each hold one value per T for the life of the process.
/// </summary>
public class TcpIpDeviceSearchManager<T> : DeviceSearchManager<T>, Interfaces.Device.ITcpIpDeviceSearchManager<T>
    where T : Interfaces.Device.IDevice
{
    private readonly ILogger<ComDeviceSearchManager<T>> Logger;
    private readonly IMediator _mediator;
    private readonly IDBKioskDeviceManager _dbKioskDeviceManager;
    private readonly ITcpIpDeviceBuilder<T> _deviceBuilder;
    private readonly IDBSettingsConfig _dbSettingsConfig;
    /// <summary>
    /// Cache of the last used address; null means it must be read from config. The address-check
    /// methods clear it to force a fresh read.
    /// </summary>
    private static DeviceAddress _deviceAddress;

    private static bool? _blockKioskOnDeviceChange;
    private bool BlockKioskOnDeviceChange
    {
        get
        {
            // Read once per T through MediatR and kept in the static field. Blocking stays on
            // unless the trimmed property value is exactly "1", so a missing property (null) also
            // yields true. Later changes to the property are not seen by this process.
            _blockKioskOnDeviceChange ??= _mediator.Send(new GetKioskPropertyByName($"DoNotBlockKioskOn{_deviceBuilder.DeviceType}Change")).Result?.Trim() != "1";
            return _blockKioskOnDeviceChange.Value;
        }
    }

    private static bool? _blockKioskIfSerialIsEmpty;
    private bool BlockKioskIfSerialIsEmpty
    {
        get
        {
            // Same one-time rule as above: only a trimmed value of "1" turns off blocking when the
            // serial is empty.
            _blockKioskIfSerialIsEmpty ??= _mediator.Send(new GetKioskPropertyByName($"DoNotBlockKioskIf{_deviceBuilder.DeviceType}SerialIsEmpty")).Result?.Trim() != "1";
            return _blockKioskIfSerialIsEmpty.Value;
        }
    }

    private readonly SettingsManager _settingsManager;

    public TcpIpDeviceSearchManager(ILogger<ComDeviceSearchManager<T>> logger, IMediator mediator,
        ITcpIpDeviceBuilder<T> deviceBuilder, IDBSettingsConfig dbSettingsConfig, IDBKioskDeviceManager dbKioskDeviceManager,
        IPaymentsReceiver paymentsReceiver, SettingsManager settingsManager)
        : base(deviceBuilder)
    {
        Logger = logger;
        _mediator = mediator;
        _deviceBuilder = deviceBuilder;
        _dbSettingsConfig = dbSettingsConfig;
        _dbKioskDeviceManager = dbKioskDeviceManager;
        _settingsManager = settingsManager;
    }

    public override void Close()
    {
        _deviceBuilder.Close();
    }

    /// <summary>
    /// Returns true when a usable address is known, meaning the IP or the port is non-empty, so an
    /// address with only a port still counts. Errors while reading or parsing the stored JSON are
    /// logged and give false.
    /// </summary>
    public bool GetLastDeviceAddress(out DeviceAddress lastAddress)
    {
        if (_deviceAddress is not null)
        {
            lastAddress = _deviceAddress; return true;
        }

        lastAddress = null;
        try
        {
            // The config key is derived from the device type, so each terminal type keeps its own
            // last used address.
            var configValue = _dbSettingsConfig.GetConfigValue(
                $"{KioskConfigParametersHelper.GetConfigParameter(_deviceBuilder.DeviceType, KioskConfigParameters.LastUsedAddress)}");

            if (string.IsNullOrEmpty(configValue))
            {
                return false; 
            }

            // Cached here, so later calls skip the config read until the address checks reset the
            // cache.
            lastAddress = _deviceAddress = JsonConvert.DeserializeObject<DeviceAddress>(configValue);
            return (!string.IsNullOrEmpty(lastAddress.IpAddress) || !string.IsNullOrEmpty(lastAddress.Port));
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }

        return false;
    }

    /// <summary>
    /// Async form of GetLastDeviceAddress that returns the flag and the address as a tuple. A
    /// stored JSON null gives (false, null) through the null-conditional checks.
    /// </summary>
    public async Task<(bool,DeviceAddress)> GetLastDeviceAddressAsync(CancellationToken token = default)
    {
        if (_deviceAddress is not null)
        {
            return (true, _deviceAddress);
        }

        DeviceAddress lastAddress = null;
        try
        {
            var configValue = await _dbSettingsConfig
                .GetConfigValueAsync($"{KioskConfigParametersHelper.GetConfigParameter(_deviceBuilder.DeviceType, KioskConfigParameters.LastUsedAddress)}",token);

            if (string.IsNullOrEmpty(configValue))
            {
                return (false,lastAddress);
            }

            _deviceAddress = lastAddress = JsonConvert.DeserializeObject<DeviceAddress>(configValue);
            return (!string.IsNullOrEmpty(lastAddress?.IpAddress) || !string.IsNullOrEmpty(lastAddress?.Port),lastAddress);
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }

        return (false,lastAddress);
    }

    /// <summary>
    /// A device that is already initialized counts as open. Otherwise opening needs a stored last
    /// address, and without one this returns false without trying.
    /// </summary>
    public override bool Open(bool needPing = false)
    {
        try
        {
            if (_deviceBuilder.Device?.IsInitialized == true)
            {
                return true;
            }

            return GetLastDeviceAddress(out var address) && Open(address,needPing);

        }
        catch (Exception e)
        {
            Logger.LogError(e,e.Message);
        }

        return false;
    }

    public override async Task<bool> OpenAsync(bool needPing = false, CancellationToken token = default)
    {
        try
        {
            if (_deviceBuilder.Device?.IsInitialized == true)
            {
                return true;
            }

            var (result, address) = await GetLastDeviceAddressAsync(token);

            return result && await OpenAsync(address,needPing,token);
        }
        catch (Exception e)
        {
            Logger.LogError(e,e.Message);
        }

        return false;
    }

    /// <summary>
    /// Only Ingenico terminals are searched; for any other device type this returns false. The
    /// address comes from the kiosk settings rather than the stored last address, which is what
    /// lets ChekAddress notice a change.
    /// </summary>
    public override bool Search()
    {
        try
        {
            if (_deviceBuilder.DeviceType == DeviceType.Ingenico)
            {
                var address = new DeviceAddress()
                {
                    IpAddress = _settingsManager.Settings.DeviceSettings.PosIpAddress,
                    Port = _settingsManager.Settings.DeviceSettings.PosIpPort
                };
                if (!Open(address)) { return false; }

                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;
                Logger.LogInformation($"Устройство обнаружено {_deviceBuilder.DeviceType}. Модель: {model}. " +
                                      $"Серийный номер {serial}. Подключено по адресу {address.IpAddress}:{address.Port}");

                // Both checks always run, because each saves or logs on its own, so the address
                // check is not skipped when the serial check already found a change. With
                // needBlockTerminal true and the default blockKioskIfSerialIsEmpty true,
                // CheckSerial reports a change whenever AddToKioskDevices returns true.
                var blockingShippingChanged = CheckSerial(model, serial, true);
                var blockingAddressChanged = ChekAddress(address);
                var reasons = new string[2];

                if (blockingShippingChanged)
                {
                    reasons[0] = $"Произошла смена Serial number устройства {_deviceBuilder.DeviceType}";
                }
                if (blockingAddressChanged)
                {
                    reasons[1] = $"Произошла смена адреса устройства {_deviceBuilder.DeviceType}";
                }

                if (blockingShippingChanged || blockingAddressChanged)
                {
                    // The builder is told once, with the settings address, even when both the
                    // serial and the address changed.
                    _deviceBuilder.HandleDeviceChanged(serial, model, $"{address.IpAddress}:{address.Port}");
                }

                return true;
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }

        return false;
    }

    /// <summary>
    /// Same steps as Search using the async check methods; the open step itself goes through the
    /// synchronous retry path.
    /// </summary>
    public override async Task<bool> SearchAsync(CancellationToken token = default)
    {
        try
        {
            if (_deviceBuilder.DeviceType == DeviceType.Ingenico)
            {
                var address = new DeviceAddress()
                {
                    IpAddress = _settingsManager.Settings.DeviceSettings.PosIpAddress,
                    Port = _settingsManager.Settings.DeviceSettings.PosIpPort
                };

                if (!Open(address, false)) { 
                    return false; 
                }

                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;
                Logger.LogInformation($"Устройство обнаружено {_deviceBuilder.DeviceType}. Модель: {model}. " +
                                      $"Серийный номер {serial}. Подключено по адресу {address.IpAddress}:{address.Port}");

                var blockingShippingChanged = await CheckSerialAsync(model, serial, true, true, token);
                var blockingAddressChanged = await ChekAddressAsync(address, token);
                var reasons = new string[2];

                if (blockingShippingChanged)
                {
                    reasons[0] = $"Произошла смена Serial number устройства {_deviceBuilder.DeviceType}";
                }
                if (blockingAddressChanged)
                {
                    reasons[1] = $"Произошла смена адреса устройства {_deviceBuilder.DeviceType}";
                }

                if (blockingShippingChanged || blockingAddressChanged)
                {
                    _deviceBuilder.HandleDeviceChanged(serial, model, $"{address.IpAddress}:{address.Port}");
                }

                return true;
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }

        return false;
    } 

    /// <summary>
    /// Retries only on a false result, for up to three attempts, waiting 2 s and then 5 s. A
    /// terminal that never answers therefore costs about 7 s of waiting plus three open calls.
    /// Exceptions from the builder are not handled by this policy and reach the caller's catch. The
    /// final outcome is logged as a single success or error event carrying the address.
    /// </summary>
    private bool Open(DeviceAddress address, bool needPing = false)
    {
        var result = Polly.Policy
            .HandleResult<bool>(empty => !empty)
            .WaitAndRetry(new[]
            {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(5)
            }, (empty, timespan) =>
            {
                if (!empty.Result)
                {
                    // Logged before each wait, with the type name of T and the delay in seconds.
                    Logger.LogInformation("Не вдалось відкрити з'єднання з {0}. Наступна спроба через {1} секунд.", typeof(T).Name, timespan.TotalSeconds);
                }
            })
            .Execute(() => _deviceBuilder.Open(address.IpAddress, address.Port,needPing));

        _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, result ? EventCode.DeviceOpenSuccessful : EventCode.DeviceOpenError, address.ToString(), false))
            .RunSync();

        return result;
    }

    /// <summary>
    /// Async form of Open with the same retry schedule; the builder call inside is synchronous,
    /// wrapped in an async lambda.
    /// </summary>
    private async Task<bool> OpenAsync(DeviceAddress address, bool needPing = false, CancellationToken token = default)
    {
        var result = await Polly.Policy
            .HandleResult<bool>(empty => !empty)
            .WaitAndRetryAsync(new[]
            {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(5)
            }, (empty, timespan) =>
            {
                if (!empty.Result)
                {
                    Logger.LogInformation("Не вдалось відкрити з'єднання з {0}. Наступна спроба через {1} секунд.", typeof(T).Name, timespan.TotalSeconds);
                }
            })
            .ExecuteAsync(async () => _deviceBuilder.Open(address.IpAddress, address.Port, needPing));

        await _mediator.Send(new AddEventLog(_deviceBuilder.EventSource,
            result ? EventCode.DeviceOpenSuccessful : EventCode.DeviceOpenError, address.ToString(), false));

        return result;
    }

    /// <summary>
    /// Reports a serial change that should block the terminal. The result of AddToKioskDevices
    /// decides whether the device counts as changed; the extra checks below apply only when
    /// blockKioskIfSerialIsEmpty is false.
    /// </summary>
    private bool CheckSerial(string model, string serial, bool needBlockTerminal = true, bool blockKioskIfSerialIsEmpty = true)
    {
        // The previous serial is read before AddToKioskDevices runs, so it reflects the record
        // from before this check. When empty serials do block, this value stays empty and is never
        // compared.
        var lastDeviceSerial =
            blockKioskIfSerialIsEmpty ? string.Empty : _dbKioskDeviceManager.GetLastSerial(_deviceBuilder.DeviceType);
        var blockTerminal = _dbKioskDeviceManager.AddToKioskDevices(_deviceBuilder.DeviceType, model, serial, $"{_deviceBuilder.DeviceType}");

        // When needBlockTerminal is false (for example BlockKioskOnDeviceChange is off), the
        // device is still added but the method always returns false and logs nothing.
        if (!blockTerminal || !needBlockTerminal) { return false; }

        if (blockTerminal)
        {
            // Example with blockKioskIfSerialIsEmpty false and AddToKioskDevices returning true:
            // last serial A1 and current A1 gives false; an empty current serial gives false;
            // current B2 falls through, logs DeviceChanged and returns true.
            if ((!blockKioskIfSerialIsEmpty && string.IsNullOrEmpty(serial))
                || (!blockKioskIfSerialIsEmpty && lastDeviceSerial == serial))
            {
                return false;
            }
        }

        _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, EventCode.DeviceChanged, serial, false)).RunSync();
        return true;
    }

    /// <summary>
    /// Async form of CheckSerial, which also reads the last serial before adding the device.
    /// </summary>
    private async Task<bool> CheckSerialAsync(string model, string serial, bool needBlockTerminal = true, bool blockKioskIfSerialIsEmpty = true,CancellationToken token = default)
    {
        var lastDeviceSerial =
            blockKioskIfSerialIsEmpty ? string.Empty : await _dbKioskDeviceManager.GetLastSerialAsync(_deviceBuilder.DeviceType,true,token);

        var blockTerminal = await _dbKioskDeviceManager.AddToKioskDevicesAsync(_deviceBuilder.DeviceType, model, serial, $"{_deviceBuilder.DeviceType}",false,null, token);

        if (!blockTerminal || !needBlockTerminal) { return false; }

        if (blockTerminal)
        {
            if ((!blockKioskIfSerialIsEmpty && string.IsNullOrEmpty(serial))
                || (!blockKioskIfSerialIsEmpty && lastDeviceSerial == serial))
            {
                return false;
            }
        }

        await _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, EventCode.DeviceChanged, serial, false));
        return true;
    }

    /// <summary>
    /// Compares the address just used with the stored one; if they differ, it saves the new address
    /// as JSON and logs AddressChanged. With no stored address the stored side is null, so any used
    /// address counts as a change and is saved.
    /// </summary>
    private bool ChekAddress(DeviceAddress usedAddress)
    {
        // Clears the cache so the comparison is made against the value in config, not one cached
        // earlier in the process.
        _deviceAddress = null;
        GetLastDeviceAddress(out var lasDeviceAddress);

        // IP and port are compared separately as strings, so a port change alone is enough.
        var blockTerminal = usedAddress?.IpAddress != lasDeviceAddress?.IpAddress || usedAddress?.Port != lasDeviceAddress?.Port;

        if (!blockTerminal) { return false; }

        _dbSettingsConfig.AddToKioskConfigSettings($"{KioskConfigParametersHelper.GetConfigParameter(_deviceBuilder.DeviceType, KioskConfigParameters.LastUsedAddress)}"
            , JsonConvert.SerializeObject(usedAddress));
        _deviceAddress = usedAddress;

        _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, EventCode.AddressChanged, $"{usedAddress.IpAddress}:{usedAddress.Port}", false)).RunSync();
       
        return true;
    }

    /// <summary>
    /// Async form of ChekAddress, reading the stored address from the returned tuple.
    /// </summary>
    private async Task<bool> ChekAddressAsync(DeviceAddress usedAddress,CancellationToken token = default)
    {
        _deviceAddress = null;
        var deviceAddress = await GetLastDeviceAddressAsync(token);

        var blockTerminal = usedAddress?.IpAddress != deviceAddress.Item2?.IpAddress || usedAddress?.Port != deviceAddress.Item2?.Port;

        if (!blockTerminal) { return false; }

        await _dbSettingsConfig.AddToKioskConfigSettingsAsync($"{KioskConfigParametersHelper.GetConfigParameter(_deviceBuilder.DeviceType, KioskConfigParameters.LastUsedAddress)}"
            , JsonConvert.SerializeObject(usedAddress),null,token);
        _deviceAddress = usedAddress;

        await _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, EventCode.AddressChanged, $"{usedAddress.IpAddress}:{usedAddress.Port}", false));

        return true;
    }

    /// <summary>
    /// Check of a device that is already open. Unlike Search, it uses the configured blocking flags
    /// and neither compares nor saves addresses. The stored last address is only passed on to
    /// HandleDeviceChanged.
    /// </summary>
    public override void CheckDevice()
    {
        if (_deviceBuilder?.Device?.IsInitialized == true && GetLastDeviceAddress(out var lasDeviceAddress))
        {
            var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
            var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;
            var blockTerminal = CheckSerial(model, serial, BlockKioskOnDeviceChange, BlockKioskIfSerialIsEmpty);

            if (blockTerminal)
            {
                _deviceBuilder.HandleDeviceChanged(serial, model, $"{lasDeviceAddress.IpAddress}:{lasDeviceAddress.Port}");
            }
        }
    }

    public override async Task CheckDeviceAsync(CancellationToken token = default)
    {
        // The address is read before the device state is checked, so a config read happens even
        // when the device is not initialized.
        var lasDeviceAddress = await GetLastDeviceAddressAsync(token);

        if (_deviceBuilder?.Device?.IsInitialized == true && lasDeviceAddress.Item1)
        {
            var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
            var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;

            var blockTerminal = await CheckSerialAsync(model, serial, BlockKioskOnDeviceChange, BlockKioskIfSerialIsEmpty);

            if (blockTerminal)
            {
                _deviceBuilder.HandleDeviceChanged(serial, model, $"{lasDeviceAddress.Item2?.IpAddress}:{lasDeviceAddress.Item2?.Port}");
            }
        }
    }
}
