/*
 * Locates a device of type T on a serial port, opens it, and tracks whether its port or serial
 * number differ from what the kiosk has on record. Search probes every listed COM port through the
 * private Open(byte). That method reserves the port with Utilities.SerialPortManager, asks the
 * builder to open it, and logs the outcome through MediatR. The model and serial that are found
 * then go through CheckSerial and CheckComPort, and any change is passed to the builder's
 * HandleDeviceChanged. The last good port is cached in a static field, which Open, Close and
 * CheckDevice read through GetLastPort. Search always closes the builder and releases the port at
 * the end, so Open must be called afterwards to use the device.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.DB;
using Interfaces.DB.Enums;
using MediatR;
using Microsoft.Extensions.Logging;
namespace DeviceManager.SearchManagers {
    /// <summary>
    /// The sync and async members mirror each other; the async ones await event logging instead of
    /// blocking on it.
    /// </summary>
    public class ComDeviceSearchManager<T>(
        ILogger<ComDeviceSearchManager<T>> logger,
        IComPortDeviceBuilder<T> deviceBuilder,
        IDBSettingsConfig dbSettingsConfig,
        IMediator mediator,
        IDBKioskDeviceManager dbKioskDeviceManager,
        IPaymentsReceiver paymentsReceiver) : DeviceSearchManager<T>(deviceBuilder), IComDeviceSearchManager<T> where T : IDevice {
        private readonly ILogger<ComDeviceSearchManager<T>> Logger = logger;
        private readonly IMediator _mediator = mediator;
        private readonly IDBKioskDeviceManager _dbKioskDeviceManager = dbKioskDeviceManager;
        private readonly IComPortDeviceBuilder<T> _deviceBuilder = deviceBuilder;
        private readonly IDBSettingsConfig _dbSettingsConfig = dbSettingsConfig;

        /// <summary>
        /// Statics in a generic class exist once per closed type, so each T has one cached port and
        /// one pair of flags shared by all instances of this manager. Null means the value has not
        /// been read yet.
        /// </summary>
        private static byte? _devicePort = null;
        private static bool? _blockKioskOnDeviceChange = null;
        private static bool? _blockKioskIfSerialIsEmpty = null;

        /// <summary>
        /// Reads the kiosk property once per T by blocking on .Result, then keeps the answer in the
        /// static field. Any value other than "1" after trimming yields true, and so does a missing
        /// value; for example, a property of " 1 " turns blocking off.
        /// </summary>
        private bool BlockKioskOnDeviceChange => _blockKioskOnDeviceChange ??= _mediator
                        .Send(new GetKioskPropertyByName($"DoNotBlockKioskOn{_deviceBuilder.DeviceType}Change"))
                        .Result?.Trim() != "1";

        /// <summary>
        /// Uses the same lazy rule as BlockKioskOnDeviceChange; false makes CheckSerial tolerate an
        /// empty or unchanged serial.
        /// </summary>
        private bool BlockKioskIfSerialIsEmpty => _blockKioskIfSerialIsEmpty ??= _mediator
                        .Send(new GetKioskPropertyByName($"DoNotBlockKioskIf{_deviceBuilder.DeviceType}SerialIsEmpty"))
                        .Result?.Trim() != "1";

        /// <summary>
        /// Returns at once when the builder already holds an initialized device. Otherwise it needs
        /// a stored port, so it fails until Search or the settings have supplied one. Any exception
        /// is logged and reported as false.
        /// </summary>
        public override bool Open(bool needPing = false) {
            try {
                if (_deviceBuilder.Device?.IsInitialized == true)
                    return true;

                return GetLastPort(out var port) && Open(port);
            } catch(Exception ex) {
                Logger.LogError(ex, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Async counterpart of Open; the cached or configured port is fetched with
        /// GetLastPortAsync and opened through OpenAsync(byte).
        /// </summary>
        public override async Task<bool> OpenAsync(bool needPing = false, CancellationToken token = default) {
            try {
                if (_deviceBuilder.Device?.IsInitialized == true)
                    return true;

                var (result, port) = await GetLastPortAsync(token);

                return result && await OpenAsync(port, token);
            } catch(Exception ex) {
                Logger.LogError(ex, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Releases the reservation only for the remembered port, then closes the builder; if no
        /// port is known, the builder is still closed.
        /// </summary>
        public override void Close() {
            if(GetLastPort(out var port)) {
                Utilities.SerialPortManager.ReleasePort($"COM{port}");
            }

            _deviceBuilder.Close();
        }

        public override bool Search() {
            var port = -1;

            try {
                // Port names are expected as "COM" plus a number. Anything after the first three
                // characters that does not parse as a byte becomes 0 and is dropped, so "COM12"
                // gives 12 while "COM300" is skipped. The list is then tried in the reverse of
                // PortList's order.
                var ports = Utilities.SerialPortManager.PortList
                    .Select(p => {
                        byte.TryParse(p.Substring(3), out var val);
                        return val;
                    })
                    .Where(x => x > 0)
                    .Reverse()
                    .ToList();

                // The first port that opens wins; Open(byte) keeps that port reserved and has
                // already released each port that failed.
                foreach(var p in ports) {
                    if(Open(p)) {
                        port = p;

                        break;
                    }
                }

                if (port == -1) 
                    return false;

                // A null model or serial becomes an empty string, so the checks and logs below
                // always get a value.
                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;

                Logger.LogInformation($"Устройство обнаружено {_deviceBuilder.DeviceType}. Модель: {model}. " +
                    $"Серийный номер {serial}. Подключен на {port}");

                // Called with its default arguments, CheckSerial reports a change whenever the
                // device record is newly added, without comparing against the previous serial.
                var isSerialChanged = CheckSerial(model, serial);
                // CheckComPort also writes the new port to the settings and logs it when it
                // differs from the stored one.
                var isComPortChanged = CheckComPort(port);

                var text = new string[] {
                    isSerialChanged ? $"Произошла смена Serial number устройства {_deviceBuilder.DeviceType}" : null,
                    isComPortChanged ? $"Произошла смена COM порта устройства {_deviceBuilder.DeviceType}" : null
                };

                // Either change leads to a single HandleDeviceChanged call with the current
                // serial, model and port.
                if (isSerialChanged || isComPortChanged) {
                    _deviceBuilder.HandleDeviceChanged(serial, model, port.ToString());
                }

                return true;
            } catch(Exception ex) {
                Logger.LogError(ex, ex.Message);

                return false;
            } finally {
                // Runs on success, failure and exception alike: the device is closed and the found
                // port is released, so a successful Search leaves nothing open.
                _deviceBuilder.Close();

                if(port != -1) {
                    Utilities.SerialPortManager.ReleasePort($"COM{port}");
                }
            }
        }

        /// <summary>
        /// Follows the same flow as Search; ports are still probed with the synchronous Open(byte),
        /// while the serial and port checks are awaited.
        /// </summary>
        public override async Task<bool> SearchAsync(CancellationToken token = default) {
            var port = -1;

            try {
                var ports = Utilities.SerialPortManager.PortList
                    .Select(p => {
                        byte.TryParse(p.Substring(3), out var val);
                        return val;
                    })
                    .Where(x => x > 0)
                    .Reverse()
                    .ToList();

                foreach(var p in ports) {
                    if(Open(p)) {
                        port = p;

                        break;
                    }
                }

                if(port == -1)
                    return false;

                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;

                Logger.LogInformation($"Устройство обнаружено {_deviceBuilder.DeviceType}. Модель: {model}. " +
                    $"Серийный номер {serial}. Подключен на {port}");

                var isSerialChanged = await CheckSerialAsync(model, serial, true, true, token);
                var isComPortChanged = await CheckComPortAsync(port, token);

                var text = new string[] {
                    isSerialChanged ? $"Произошла смена Serial number устройства {_deviceBuilder.DeviceType}" : null,
                    isComPortChanged ? $"Произошла смена COM порта устройства {_deviceBuilder.DeviceType}" : null
                };

                if(isSerialChanged || isComPortChanged) {
                    _deviceBuilder.HandleDeviceChanged(serial, model, port.ToString());
                }

                return true;
            } catch(Exception ex) {
                Logger.LogError(ex, ex.Message);

                return false;
            } finally {
                _deviceBuilder.Close();

                if(port != -1) {
                    Utilities.SerialPortManager.ReleasePort($"COM{port}");
                }
            }
        }
        /// <summary>
        /// Serves the cached port when one is present; otherwise it reads the device type's Port
        /// setting and caches it only if it parses as a byte. On a missing or unparsable value it
        /// returns false with port 0 and leaves the cache empty, so the next call reads the
        /// settings again.
        /// </summary>
        public bool GetLastPort(out byte port) {
            if(_devicePort != null) {
                port = _devicePort.Value;

                return true;
            }

            var portStr = _dbSettingsConfig.GetConfigValue(_deviceBuilder.DeviceType.GetConfigParameter(KioskConfigParameters.Port));
            var result = byte.TryParse(portStr, out port);
            if(result) {
                _devicePort = port;
            }

            return result;
        }
        /// <summary>
        /// Async form of GetLastPort with the same caching rules; port is 0 when result is false.
        /// </summary>
        public async Task<(bool result, byte port)> GetLastPortAsync(CancellationToken token = default) {
            var port = byte.MinValue;

            if (_devicePort != null) {
                port = _devicePort.Value;

                return (true, port);
            }

            var portStr = await _dbSettingsConfig.GetConfigValueAsync(_deviceBuilder.DeviceType.GetConfigParameter(KioskConfigParameters.Port));
            var result = byte.TryParse(portStr, out port);
            if (result) {
                _devicePort = port;
            }

            return (result, port);
        }

        /// <summary>
        /// Clears the cache first so the comparison uses the stored setting rather than a value
        /// cached earlier. If no valid port is stored, comPort is 0, and since Search only passes
        /// ports above 0, the port counts as changed. Example: stored 3 and used 5 gives true,
        /// updates the settings to 5 and logs a NewPort event with 5.
        /// </summary>
        private bool CheckComPort(int usedPort) {
            _devicePort = null;

            GetLastPort(out var comPort);

            if(usedPort == comPort) {
                return false;
            }

            _dbSettingsConfig.AddToKioskConfigSettings(_deviceBuilder.DeviceType.GetConfigParameter(KioskConfigParameters.Port), usedPort.ToString());
            _devicePort = (byte)usedPort;

            _mediator?.Send(new AddEventLog(
                    _deviceBuilder.EventSource,
                    EventCode.NewPort,
                    usedPort.ToString()
                )).RunSync();

            return true;
        }

        /// <summary>
        /// Async form of CheckComPort; the settings write and the event log are awaited in that
        /// order.
        /// </summary>
        private async Task<bool> CheckComPortAsync(int usedPort, CancellationToken token = default) {
            _devicePort = null;

            var (_, comPort) = await GetLastPortAsync(token);

            if (usedPort == comPort) {
                return false;
            }

            await _dbSettingsConfig.AddToKioskConfigSettingsAsync(_deviceBuilder.DeviceType.GetConfigParameter(KioskConfigParameters.Port), usedPort.ToString(), token: token);
            _devicePort = (byte)usedPort;

            await _mediator.Send(new AddEventLog(
                    _deviceBuilder.EventSource,
                    EventCode.NewPort,
                    usedPort.ToString()
                ), token);

            return true;
        }

        /// <summary>
        /// Reports true only when the device record is newly added and blocking is wanted; when
        /// blockKioskIfSerialIsEmpty is false, the serial must also be non-empty and differ from
        /// the previous one. A true result also logs NewSerial. AddToKioskDevices runs in every
        /// case, even when needBlockTerminal is false. Example: with the empty-serial flag false
        /// and a previous serial of "A", a new "A" gives false and a new "B" gives true.
        /// </summary>
        private bool CheckSerial(string model, string serial, bool needBlockTerminal = true, bool blockKioskIfSerialIsEmpty = true) {
            // Get the previous serial
            var previousSerial = !blockKioskIfSerialIsEmpty ? _dbKioskDeviceManager.GetLastSerial(_deviceBuilder.DeviceType, true) : string.Empty;

            // The previous serial is fetched before this add, and only when the empty-or-unchanged
            // exemption can apply; otherwise it stays empty and is never compared.
            var isDeviceAdded = _dbKioskDeviceManager.AddToKioskDevices(
                _deviceBuilder.DeviceType,
                model,
                serial,
                _deviceBuilder.DeviceType.ToString()
            );

            // Если не было блокировки, значит всё и так ок.
            if (!isDeviceAdded || !needBlockTerminal) {
                return false;
            }

            if (isDeviceAdded) {
                // Проверка на пустоту серийника + совпадение серийных номеров.
                if ((!blockKioskIfSerialIsEmpty && string.IsNullOrEmpty(serial)) || (!blockKioskIfSerialIsEmpty && previousSerial == serial)) {
                    return false;
                }
            }

            // Only reached for a reported change, so the NewSerial event carries the new serial.
            _mediator.Send(new AddEventLog(
                _deviceBuilder.EventSource,
                EventCode.NewSerial,
                serial
            )).RunSync();

            return true;
        }

        /// <summary>
        /// Async form of CheckSerial with identical decisions; SearchAsync passes both flags as
        /// true explicitly.
        /// </summary>
        private async Task<bool> CheckSerialAsync(string model, string serial, bool needBlockTerminal = true, bool blockKioskIfSerialIsEmpty = true, CancellationToken token = default) {
            // Get the previous serial
            var previousSerial = !blockKioskIfSerialIsEmpty ? await _dbKioskDeviceManager.GetLastSerialAsync(_deviceBuilder.DeviceType, true, token) : string.Empty;

            var isDeviceAdded = await _dbKioskDeviceManager.AddToKioskDevicesAsync(
                _deviceBuilder.DeviceType,
                model,
                serial,
                _deviceBuilder.DeviceType.ToString(),
                cancellationToken: token
            );

            // Если не было блокировки, значит всё и так ок.
            if (!isDeviceAdded || !needBlockTerminal) {
                return false;
            }

            if (isDeviceAdded) {
                // Проверка на пустоту серийника + совпадение серийных номеров.
                if ((!blockKioskIfSerialIsEmpty && string.IsNullOrEmpty(serial)) || (!blockKioskIfSerialIsEmpty && previousSerial == serial)) {
                    return false;
                }
            }

            await _mediator.Send(new AddEventLog(
                _deviceBuilder.EventSource,
                EventCode.NewSerial,
                serial
            ));

            return true;
        }

        /// <summary>
        /// Reserving through SerialPortManager comes first, so a port held elsewhere is skipped
        /// without touching the device or logging. On success the reservation is kept and becomes
        /// the caller's to release; on failure or exception it is released here. Both connection
        /// success and connection failure are logged as events.
        /// </summary>
        private bool Open(byte comPort) {
            try {
                if(!Utilities.SerialPortManager.ReservePort($"COM{comPort}")) {
                    return false;
                }

                var res = _deviceBuilder.Open(comPort);

                if(res) {
                    _mediator.Send(new AddEventLog(
                        _deviceBuilder.EventSource,
                        EventCode.NewConnection,
                        comPort.ToString(),
                        false
                    )).RunSync();
                } else {
                    _mediator.Send(new AddEventLog(
                        _deviceBuilder.EventSource,
                        EventCode.NewConnectionFail,
                        comPort.ToString()
                    )).RunSync();

                    Utilities.SerialPortManager.ReleasePort($"COM{comPort}");
                }

                return res;
            } catch(Exception ex) {
                Logger.LogError(ex, ex.Message);

                Utilities.SerialPortManager.ReleasePort($"COM{comPort}");

                return false;
            }
        }

        /// <summary>
        /// Same as Open(byte) but awaits the event logs; the cancellation token is not passed to
        /// them.
        /// </summary>
        private async Task<bool> OpenAsync(byte comPort, CancellationToken token = default) {
            try {
                if (!Utilities.SerialPortManager.ReservePort($"COM{comPort}")) {
                    return false;
                }

                var res = _deviceBuilder.Open(comPort);

                if (res) {
                    await _mediator.Send(new AddEventLog(
                        _deviceBuilder.EventSource,
                        EventCode.NewConnection,
                        comPort.ToString(),
                        false
                    ));
                } else {
                    await _mediator.Send(new AddEventLog(
                        _deviceBuilder.EventSource,
                        EventCode.NewConnectionFail,
                        comPort.ToString()
                    ));

                    Utilities.SerialPortManager.ReleasePort($"COM{comPort}");
                }

                return res;
            } catch (Exception ex) {
                Logger.LogError(ex, ex.Message);

                Utilities.SerialPortManager.ReleasePort($"COM{comPort}");

                return false;
            }
        }

        /// <summary>
        /// Rechecks only the serial of a device that is already initialized, and only when a last
        /// port is known; the port is not compared here. Unlike Search, the blocking flags come
        /// from kiosk properties. With DoNotBlockKioskOn…Change set to "1", this never reports a
        /// change, although the device record is still added.
        /// </summary>
        public override void CheckDevice() {
            if(_deviceBuilder.Device.IsInitialized && GetLastPort(out var port)) {
                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;

                var isSerialChanged = CheckSerial(model, serial, BlockKioskOnDeviceChange, BlockKioskIfSerialIsEmpty);

                if(isSerialChanged) {
                    _deviceBuilder.HandleDeviceChanged(serial, model, port.ToString());
                }
            }
        }

        /// <summary>
        /// Async form of CheckDevice; the port still comes from the synchronous GetLastPort.
        /// </summary>
        public override async Task CheckDeviceAsync(CancellationToken token = default) {
            if (_deviceBuilder.Device.IsInitialized && GetLastPort(out var port)) {
                var model = _deviceBuilder.Device.GetModel() ?? string.Empty;
                var serial = _deviceBuilder.Device.GetSerial() ?? string.Empty;

                var isSerialChanged = await CheckSerialAsync(model, serial, BlockKioskOnDeviceChange, BlockKioskIfSerialIsEmpty, token);

                if (isSerialChanged) {
                    _deviceBuilder.HandleDeviceChanged(serial, model, port.ToString());
                }
            }
        }
    }
}
