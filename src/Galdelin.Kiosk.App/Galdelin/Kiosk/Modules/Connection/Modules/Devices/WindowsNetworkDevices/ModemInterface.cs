/*
 * Drives one RAS dial-up modem: finds its serial ports through the registry, reads identity, SIM,
 * signal, cell, balance and phone-number data with AT commands, and dials or hangs up a RAS
 * connection built from a phone-book entry. InitializeAsync must run first, because it resolves
 * the main and interface ports that WorkingPort reopens on every use. It also reads the IMSI, and
 * MCC and MNC derived from it select the GPRS settings. Connecting may switch SIM slots and reset
 * the modem with CFUN before dialing. Traffic is summed across sessions, and a static lock
 * serializes externally run commands.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Modules.Connection.Commands;
using Galdelin.Kiosk.Modules.Connection.Data.WinData;
using Galdelin.Kiosk.Modules.Connection.Helpers;
using Galdelin.Kiosk.Modules.Connection.Tools;
using Galdelin.Kiosk.Modules.Connection.Tools.Converter;
using Galdelin.Kiosk.SerialPortLib;
using DotRas;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Polly;
using Garvifen.BusinessObjects.ATCommands;
using Serilog;
using ILogger = Serilog.ILogger;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices.WindowsNetworkDevices;

using Interfaces = global::Interfaces;
using SettingsConfig = global::SettingsConfig;

internal sealed class ModemInterface : IModemNetworkDevice, IDisposable, IEquatable<ModemInterface>, INotifyPropertyChanged
{
    #region Static and readonly

    /// <summary>
    /// Baud rates tried in this order, fastest first, when no cached speed for a port answers. The
    /// first rate at which the port replies to "AT" is kept in workingPortSpeeds.
    /// </summary>
    private static readonly int[] PredefindedPorts = { 115200, 57600, 56000, 38400, 33600, 28800, 19200, 14400, 9600, 4800 };
    private static readonly ILogger Logger = Log.ForContext<ModemInterface>();
    /// <summary>
    /// Guards only the choice and creation of the port object in WorkingPort. It does not serialize
    /// the AT traffic that callers then send on it.
    /// </summary>
    private readonly object portLocker = new();
    /// <summary>
    /// Static, so SafeRunCommandAsync calls on every modem instance in the process share one lock,
    /// not just calls on this modem.
    /// </summary>
    private static readonly object _safeCommandLock = new object();

    #endregion Static and readonly

    /// <summary>
    /// The RAS device this instance stands for. Equality, hashing, Name and Id all come from it.
    /// </summary>
    private readonly RasDevice device;

    /// <summary>
    /// Cached balance text, returned when ProvideRealtimeData is off. UpdateDeviceInfo and the
    /// balance timer refresh it.
    /// </summary>
    private string balance;
    private string _phoneNumber;

    /// <summary>
    /// Written nowhere in this class; balance refresh timing comes from _timer instead.
    /// </summary>
    private DateTime lastBalanceCheckDate;
    private const int SafeCommandLockTimeoutMs = 5000;
    private const int SafeCommandLockConnectTimeoutMs = 30000;
    /// <summary>
    /// Интервал выполнения USSD запроса в миллисекундах.
    /// </summary>
    private const int UssdInterval = 2000;

    /// <summary>
    /// One-shot flag set by DoNotCloseConnection. The next DisconnectAsync consumes it, resets it
    /// and skips the hang-up.
    /// </summary>
    private bool _doNotCloseConnection;

    /// <summary>
    /// Handle returned by the last Dial. CurrentConnection uses it to match the live connection
    /// even when the device name differs.
    /// </summary>
    private RasHandle currentRasHandle;
    /// <summary>
    /// Supplies the phone book and the GPRS settings by MCC/MNC. It must be set through
    /// SetDataProvider before GprsSetting or CurrentRasEntry is read, since both dereference it.
    /// </summary>
    private IConnectionCommunicator dataProvider;
    private string imsi;

    /// <summary>
    /// Name and baud of the port the modem is attached to, found by InitializeSerial. While it is
    /// null, Status reports Disconnected and WorkingPort has nothing to fall back on.
    /// </summary>
    private SerialPortData modemPortData;
    /// <summary>
    /// Optional extra port of a composite USB modem that answered AT+GMI. WorkingPort prefers it
    /// over the main port.
    /// </summary>
    private SerialPortData interfacePortData;

    /// <summary>
    /// Set once QDSIM slot detection finishes without an exception, so later UpdateDeviceInfo calls
    /// skip it.
    /// </summary>
    private bool simSlotsDetected;

    /// <summary>
    /// Set when dialing throws a RasException and cleared on success. It drives the Error status
    /// and gates TryFixModem together with hadSuccessConnections.
    /// </summary>
    private bool lastConnectionError;
    private bool hadSuccessConnections;

    /// <summary>
    /// Limits the CFUN reset to one try per connect attempt; ConnectAsync and each SIM slot in
    /// ConnectInternalMulti reset it.
    /// </summary>
    private bool cfunFixTried;

    private string locationData;

    private string modemAttachedSerialName;

    /// <summary>
    /// Byte count of the running session, refreshed every second by trafficSaveTimer.
    /// OnDisconnected adds it to savedTrafficUsage.
    /// </summary>
    private long lastSeanceTrafficUsage;

    /// <summary>
    /// Bytes of finished sessions. CurrentTrafficUsage adds the live session's statistics to it.
    /// </summary>
    private long savedTrafficUsage;

    private int signalQuality;

    /// <summary>
    /// Chosen by TestUSSDEncoding; Encode and Decode apply PDU conversion to USSD text only when it
    /// is true.
    /// </summary>
    private bool usePduEncoding;

    /// <summary>
    /// Set by DetectModemType. When true, SIM status, USSD balance, phone number and encoding
    /// checks are skipped, and IsSimOK is always true.
    /// </summary>
    private bool isCDMA;

    /// <summary>
    /// Sorted slot numbers parsed from AT+QDSIM=?. More than one entry makes connecting go through
    /// ConnectInternalMulti.
    /// </summary>
    private int[] availableSimSlots;
    /// <summary>
    /// Fires every second while a session is up, so the session's byte count survives even when the
    /// connection drops without DisconnectAsync.
    /// </summary>
    private readonly System.Timers.Timer trafficSaveTimer;
    private bool provideRealtimeData;

    protected SettingsConfig.Sections.NetworkSettings NetworkSettings => _settingsManager.Settings.NetworkSettings;

    /// <summary>
    /// Last baud rate that answered, per port name. GetComPort tries it before scanning
    /// PredefindedPorts again.
    /// </summary>
    private readonly Dictionary<string, int> workingPortSpeeds = new (5);


    /// <summary>
    /// Only stores its arguments and prepares the traffic timer; no port or registry access happens
    /// until InitializeAsync.
    /// </summary>
    public ModemInterface(RasDevice modem, SettingsConfig.SettingsManager settingsManager)
    {
        device = modem;
        _settingsManager = settingsManager;
        // AutoReset keeps it firing every 1000 ms until Stop is called in OnDisconnected.
        trafficSaveTimer = new System.Timers.Timer(1000) { AutoReset = true };
        trafficSaveTimer.Elapsed += (_, _) => SaveCurrentSeanceTrafficUsage();
    }

    public SimStatus? SimStatus { get; private set; }

    /// <summary>
    /// Evaluated on every read: the data provider looks up settings by the current MCC and MNC. It
    /// can be null until the IMSI has been read, and it changes after a SIM switch.
    /// </summary>
    private SettingsConfig.PPPSettings.GprsSetting GprsSetting => dataProvider.GetGPRSSettings(MCC, MNC);

    public string AttachedPort => modemAttachedSerialName;

    #region Connection

    /// <summary>
    /// A handle counts as active only when it exists, is valid and has not been closed.
    /// </summary>
    private bool IsHandleActive => currentRasHandle != null && !currentRasHandle.IsInvalid && !currentRasHandle.IsClosed;

    /// <summary>
    /// Live RAS connection for this modem, matched by device name or by the dial handle. It returns
    /// null when nothing matches or the RAS query throws.
    /// </summary>
    private RasConnection CurrentConnection
    {
        get
        {
            try
            {
                return RasConnection.GetActiveConnections()
                    .FirstOrDefault(o => o.Device.Name == Name || (IsHandleActive && o.Handle.Equals(currentRasHandle)));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return null;
            }
        }
    }

    #endregion Connection

    /// <summary>
    /// Single-slot and undetected modems both count as single-SIM. For example, slots {1,2} give
    /// true and {1} gives false.
    /// </summary>
    private bool IsMultiSim => availableSimSlots is { Length: > 1 };

    #region Public funcions and methods

    /// <summary>
    /// Two instances are equal when they wrap equal RasDevice objects; GetHashCode hashes the same
    /// device, so the two stay consistent.
    /// </summary>
    public bool Equals(ModemInterface other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Equals(device, other.device);
    }

    public bool IsRasInterface => true;

    #region Network info

    /// <summary>
    /// PPP adapter that is up and whose name equals the active connection's entry name. It is null
    /// when there is no connection or the adapter lookup throws.
    /// </summary>
    public NetworkInterface PhysicalInterface
    {
        get
        {
            var activeConnection = CurrentConnection;
            if (activeConnection != null)
            {
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o =>
                            o.OperationalStatus == OperationalStatus.Up && o.NetworkInterfaceType == NetworkInterfaceType.Ppp &&
                            o.Name == activeConnection.EntryName
                        );
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// First IPv4 unicast address on the PPP adapter, or null when the adapter is missing or has no
    /// IPv4 address.
    /// </summary>
    public IPAddress UnicastIP
    {
        get
        {
            var networkInterface = PhysicalInterface;
            if (networkInterface == null)
            {
                return null;
            }

            var ip4Properties = networkInterface.GetIPProperties();
            var gatewayInfo = ip4Properties.UnicastAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
            if (gatewayInfo != null)
            {
                return gatewayInfo.Address;
            }

            return null;
        }
    }

    /// <summary>
    /// Reports the adapter's own unicast IPv4 address as text, not a separately resolved gateway.
    /// </summary>
    public string Gateway => UnicastIP?.ToString();

    IEnumerable<IPAddress> INetworkDevice.DnsAdresses => PhysicalInterface?.GetIPProperties()?.DnsAddresses.Select(r => r);

    /// <summary>
    /// Checks run in priority order, so a missing main port wins over any connection state.
    /// </summary>
    public Interfaces.Network.Enums.NetworkStatus Status
    {
        get
        {
            var activeConnection = CurrentConnection;
            var physicalInterface = PhysicalInterface;

            if (modemPortData == null)
            {
                return Interfaces.Network.Enums.NetworkStatus.Disconnected;
            }

            // No RAS connection: Error after a failed dial, otherwise WaitingForConnection.
            if (activeConnection == null)
            {
                if (lastConnectionError)
                {
                    return Interfaces.Network.Enums.NetworkStatus.Error;
                }

                return Interfaces.Network.Enums.NetworkStatus.WaitingForConnection;
            }

            // A connection with its PPP adapter up is Online. A connection whose adapter is not
            // yet up or not found is only Initialized.
            if (physicalInterface != null)
            {
                return Interfaces.Network.Enums.NetworkStatus.Online;
            }

            return Interfaces.Network.Enums.NetworkStatus.Initialized;
        }
    }

    /// <summary>
    /// Treats CDMA modems as SIM-ready because their SIM status is never queried.
    /// </summary>
    public bool IsSimOK => isCDMA || SimStatus == Data.WinData.SimStatus.Ready;
    public Interfaces.Network.Enums.InterfaceType InterfaceType => Interfaces.Network.Enums.InterfaceType.Modem;
    public string FullName => $"{Manufacturer} {Model}";

    /// <summary>
    /// Combines the identifiers read by UpdateDeviceInfo; any of them may be empty or null when the
    /// modem did not answer.
    /// </summary>
    public string SerialNumber => $"IMEI: {IMEI}; IMSI: {IMSI}; ICCID: {ICCID}, PhoneNumber: {PhoneNumber},";

    #endregion Network info

    /// <inheritdoc />
    public string Description => MNC;

    /// <inheritdoc />
    public string Info => $"{FullName} ({OperatorName} {SignalQuality}%) [{Status}]";

    public bool IsCDMAModem => isCDMA;

    /// <inheritdoc />
    public string Name
    {
        get
        {
            if (device != null)
            {
                return device.Name;
            }

            return string.Empty;
        }
    }

    /// <inheritdoc />
    public void SetDataProvider(IConnectionCommunicator provider)
    {
        dataProvider = provider;
    }

    /// <summary>
    /// Blocks on DisconnectAsync and only logs errors, so Dispose never throws from here.
    /// </summary>
    public void Uninitialize()
    {
        try
        {
            DisconnectAsync().RunSync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Clears the reset flag so each call may try one CFUN reset. It then takes the slot-switching
    /// path only when more than one SIM slot was detected.
    /// </summary>
    public async Task<bool> ConnectAsync()
    {
        cfunFixTried = false;

        return IsMultiSim ? ConnectInternalMulti() : ConnectInternal();
    }

    /// <summary>
    /// Tries each detected slot in turn until one connects. The slot value is passed to
    /// SwitchToSimCard. Example with slots {1,2} and current slot 1: the first slot dials
    /// without switching; if that fails, the second sends AT+QDSIM=2, refreshes device info, then
    /// dials.
    /// </summary>
    private bool ConnectInternalMulti()
    {
        var currentSlot = CurrentSimNumber;
        Logger.Information("Текущая сим-карта: {0}", currentSlot);
        for (var index = 0; index < availableSimSlots.Length; index++)
        {
            var isSkippedFirstSlot = true;
            var isSlotReady = true;
            // The only case that skips switching is index 0 while the first slot is already
            // active. Every other case switches, even to the slot that is already current.
            if (index == 0 && currentSlot != availableSimSlots[0] || index != 0)
            {
                isSlotReady = SwitchToSimCard(availableSimSlots[index]);
            }
            else
            {
                isSkippedFirstSlot = false;
            }

            if (!isSlotReady)
            {
                continue;
            }

            // After a switch, device info is re-read so the new SIM's IMSI, MCC/MNC and GPRS
            // settings are used for dialing.
            if (isSkippedFirstSlot)
            {
                try
                {
                    using var port = WorkingPort;
                    UpdateDeviceInfo(port.InternalPort);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    // A failed refresh stops the whole loop, and the method returns false without
                    // trying further slots.
                    break;
                }
            }

            cfunFixTried = false;
            var connectResult = ConnectInternal();
            if (connectResult)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns 0 when the port cannot be opened or QDSIM cannot be parsed, which
    /// ConnectInternalMulti then compares with the first detected slot.
    /// </summary>
    private int CurrentSimNumber
    {
        get
        {
            try
            {
                using var port = WorkingPort;
                return CurrentSimSlot(port.InternalPort);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            return 0;
        }
    }

    /// <summary>
    /// Radio off with CFUN=0, then QDSIM selects the slot. Only a correct QDSIM reply leads to
    /// CFUN=1 and success; otherwise the radio is left as CFUN=0 set it.
    /// </summary>
    private bool SwitchToSimCard(int slotNumber)
    {
        Logger.Information("Переключение на сим-карту #{0}", slotNumber);
        try
        {
            using var port = WorkingPort;
            // Waits up to 10 s for the modem to turn the radio off before the slot change.
            var cfun0Result = ATCommand.Send(port.InternalPort, "AT+CFUN=0", false, TimeSpan.FromSeconds(10), isCommandMustBeCorrect: true);
            Logger.Debug(cfun0Result.Response);

            //AT+QDSIM=1 – переключение на Sim-1
            //AT+QDSIM=2 – переключение на Sim-2
            var switchResult = ATCommand.Send(port.InternalPort, string.Format("AT+QDSIM={0}", slotNumber), false, isCommandMustBeCorrect: true);
            if (switchResult.IsCorrect)
            {
                _ = ATCommand.Send(port.
                    InternalPort, "AT+CFUN=1",
                    false,
                    TimeSpan.FromSeconds(10),
                    isCommandMustBeCorrect: true);
                Logger.Information("Переключение на сим-карту #{0} завершено", slotNumber);
                return true;
            }

            Logger.Debug("switchCmd: {0}", switchResult.Response);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        Logger.Information("Переключение на сим-карту #{0} неуспешно", slotNumber);
        return false;
    }

    /// <summary>
    /// Parses the single digit after "+QDSIM: ". Any other reply throws, and the callers catch and
    /// log it.
    /// </summary>
    private int CurrentSimSlot(SerialPort port)
    {
        Logger.Debug("Определение текущей симкарты");

        // Команда для получения текущей sim-карты AT+QDSIM?, - Ответ — +QDSIM: 1 (1-й sim, встроенный в модем), +QDSIM: 2 (2-й sim, отдельно лежащая в слоте)
        var currentSimCommand = ATCommand.Send(port, "AT+QDSIM?", false, TimeSpan.FromSeconds(5), isCommandMustBeCorrect: true);
        if (currentSimCommand.IsCorrect)
        {
            var numberMatch = Regex.Match(currentSimCommand.Response, @"\+QDSIM: (\d)");
            if (numberMatch.Success)
            {
                return numberMatch.Groups[1].Value.ToInt();
            }
        }

        throw new ArgumentException("Не удалось определить текущий слот сим-карты. Ответ:" + currentSimCommand.Response);
    }

    /// <summary>
    /// Returns true immediately when already Online. Otherwise it builds or refreshes the
    /// phone-book entry, hangs up stale connections, may reset the modem, then dials. Any failure
    /// after dialing starts is logged, and it retries once if a CFUN reset was performed.
    /// </summary>
    private bool ConnectInternal()
    {
        try
        {
            if (Status == Interfaces.Network.Enums.NetworkStatus.Online)
            {
                return true;
            }

            var entry = CurrentRasEntry;
            if (entry == null)
            {
                Logger.Warning("Модем {0} не найден или отключен", Name);
                return false;
            }

            Logger.Debug("Инициализация подключения через модем {0}...", Name);

            // Hangs up any leftover connection for this device first, so the dial does not collide
            // with it.
            CloseCurrentConnection();
            // Runs the reset before dialing when the previous attempt failed and this device never
            // connected. Its result is ignored here.
            TryFixModem();

            Logger.Debug("Начало подключения через модем {0}", Name);
            // Synchronous RAS dial; a RasException from it marks the error state in the catch
            // below.
            Dial(entry);

            // Re-reads SIM and signal data, now that the radio is registered, before the session
            // is counted as started.
            UpdateDeviceData();
            // Starts the per-second traffic snapshot that OnDisconnected relies on.
            trafficSaveTimer.Start();

            lastConnectionError = false;
            hadSuccessConnections = true;

            return true;
        }
        catch (RasException ex)
        {
            hadSuccessConnections = false;
            lastConnectionError = true;
            Logger.Error($"Код: {ex.ErrorCode}. Сообщение: {ex.Message}", ex);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
            Logger.Debug(ex.StackTrace);
        }

        // The recursion is bounded: TryFixModem sets cfunFixTried, so a second failure returns
        // false instead of resetting again.
        if (TryFixModem())
        {
            Logger.Information("Попытка переподключения...");
            return ConnectInternal();
        }

        return false;
    }

    /// <summary>
    /// Allowed only when resets are enabled in settings, the last dial failed, no dial has
    /// succeeded since, and no reset was tried in this attempt. Devices whose name starts with
    /// PANTECH get only CFUN=6; others need CFUN=4 followed by CFUN=6 to both succeed.
    /// </summary>
    private bool TryFixModem()
    {
        if (!NetworkSettings.EnableModemReset)
        {
            return false;
        }

        if (!lastConnectionError || hadSuccessConnections || cfunFixTried)
        {
            return false;
        }

        cfunFixTried = true;
        try
        {
            if (Name.StartsWith("PANTECH", StringComparison.InvariantCultureIgnoreCase))
            {
                return SendCFUN6();
            }

            return SendCFUN4() && SendCFUN6();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        return false;
    }

    /// <summary>
    /// A successful send sleeps ResetConnectionTimeout seconds so the modem can restart before the
    /// next step; the port is disposed when the method ends.
    /// </summary>
    private bool SendCFUN6()
    {
        using var port = WorkingPort;
        Logger.Information("Отсылаем команду AT+CFUN=6");
        if (port == null)
        {
            Logger.Information("Не найден порт");
            return false;
        }

        var command = new ATCommand("AT+CFUN=6");
        var result = command.Send(port.InternalPort, null, false, false);
        if (result)
        {
            Thread.Sleep(TimeSpan.FromSeconds(NetworkSettings.ResetConnectionTimeout));
            Logger.Information("Команда отправлена успешно");
            return true;
        }

        Logger.Information("Модем не поддерживает команду AT+CFUN=6");
        return false;
    }

    /// <summary>
    /// Same wait as SendCFUN6, but success is judged by a correct reply to AT+CFUN=4.
    /// </summary>
    private bool SendCFUN4()
    {
        using var port = WorkingPort;
        Logger.Information("Отсылаем команду AT+CFUN=4");
        if (port == null)
        {
            Logger.Information("Не найден порт");
            return false;
        }

        var result = ATCommand.Send(port.InternalPort, "AT+CFUN=4", echo: false, isCommandMustBeCorrect: false);
        if (result.IsCorrect)
        {
            Thread.Sleep(TimeSpan.FromSeconds(NetworkSettings.ResetConnectionTimeout));
            Logger.Information("Команда выполнена успешно");
            return true;
        }

        Logger.Information("Модем не поддерживает команду AT+CFUN=4");
        return false;
    }

    /// <summary>
    /// Full device info is re-read only while the SIM is not ready; signal and cell data are
    /// refreshed every time.
    /// </summary>
    private void UpdateDeviceData()
    {
        try
        {
            using var port = WorkingPort;
            if (port != null)
            {
                if (!IsSimOK)
                {
                    UpdateDeviceInfo(port.InternalPort);
                }

                UpdateDeviceStatus(port.InternalPort);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Connect is attempted even when disconnect failed; the result is true only when both steps
    /// succeed.
    /// </summary>
    public async Task<bool> ReconnectAsync()
    {
        var disconnectResult = await DisconnectAsync();
        var connectResult = await ConnectAsync();
        return disconnectResult && connectResult;
    }

    /// <summary>
    /// A pending DoNotCloseConnection request wins over everything: it is cleared and reported as
    /// success without touching the connection.
    /// </summary>
    public async Task<bool> DisconnectAsync()
    {
        if (_doNotCloseConnection)
        {
            _doNotCloseConnection = false;
            Logger.Information("Пропускаємо роз'єднання по причині DoNotCloseConnection");
            return true;
        }

        var currentconnection = CurrentConnection;
        if (currentconnection == null)
        {
            Logger.Debug("{0}: Соединение не активно", Name);
            return true;
        }

        Logger.Debug("{0}: Разрыв соединения...", Name);
        try
        {
            // Traffic is banked before the hang-up, because the statistics are gone once the
            // connection closes.
            SaveCurrentTrafficStatistic();
            CloseCurrentConnection();
            CloseCurrentHandle();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
        finally
        {
            Logger.Debug("{0}: Соединение разорвано", Name);
        }

        return false;
    }

    /// <summary>
    /// True when RAS lists a device with the same name and type as this one; a null device list
    /// gives false.
    /// </summary>
    public bool DeviceIsPresent =>
        RasDevice.GetDevices()?.Any(o => IsDeviceEqual(o, Device)) ?? false;

    #endregion Public funcions and methods

    /// <inheritdoc />
    public Task InitializeAsync()
    {
        // Clears any earlier connection before probing ports, since an active dial-up session can
        // hold the modem's port.
        CloseCurrentConnection();

        try
        {
            // DetectPorts also sets modemAttachedSerialName from the registry, so it must run
            // before the main port is filtered out and before InitializeSerial.
            var detectedPorts = DetectPorts() ?? new HashSet<string>();
            detectedPorts.RemoveWhere(o => o == modemAttachedSerialName);
            if (detectedPorts.Count == 0)
            {
                Logger.Debug("Дополнительных портов для модема {0} не обнаружено", Name);
            }
            else
            {
                Logger.Debug("Дополнительные порты для проверки с модемом {0} - {1}", Name, detectedPorts.Aggregate(string.Empty, (c, n) => c + n + ",").Trim(','));
            }

            InitializeSerial(detectedPorts);
            if (modemPortData != null)
            {
                Logger.Debug("Модем {0} подключен на основной порт {1}:{2}", Name, modemPortData.PortName, modemPortData.BaudRate);
            }

            if (interfacePortData != null)
            {
                Logger.Debug("Подключен {0} интерфейсный порт {1}:{2}", Name, interfacePortData.PortName, interfacePortData.BaudRate);
            }

            if (modemPortData != null)
            {
                using var port = WorkingPort;
                UpdateDeviceInfo(port.InternalPort);
                UpdateDeviceStatus(port.InternalPort);
            }

            // The balance timer waits 2 minutes, then repeats every BalanceCheckInterval minutes;
            // for example 30 minutes gives 1,800,000 ms.
            var balanceCheckInterval = (int)TimeSpan.FromMinutes(NetworkSettings.BalanceCheckInterval).TotalMilliseconds;
            _timer = new Timer(UpdateBalance, null, (int)TimeSpan.FromMinutes(2).TotalMilliseconds, balanceCheckInterval);
        }
        catch (Exception ex)
        {
            Logger.Error("Ошибка инициализации модема", ex);
            Logger.Debug(ex.Message + ex.StackTrace);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Extra COM ports are looked up only for modems whose matching device id starts with "USB\".
    /// Any exception yields null.
    /// </summary>
    private HashSet<string> DetectPorts()
    {
        try
        {
            var deviceId = DetectDeviceParameters();

            var result = new HashSet<string>();
            if (!string.IsNullOrEmpty(deviceId) && deviceId.StartsWith("USB\\", StringComparison.InvariantCultureIgnoreCase))
            {
                var compositeSerials = FindCompositeSerialPorts(deviceId);
                if (compositeSerials != null)
                {
                    foreach (var serialPorts in compositeSerials)
                    {
                        result.Add(serialPorts);
                    }
                }
            }

            result.RemoveWhere(o => o == modemAttachedSerialName);
            return result;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        return null;
    }

    #region Modem status

    /// <summary>
    /// Opens a fresh port object on each read, preferring the interface port and falling back to
    /// the main port. Callers own the result and dispose it, usually with using. The result is null
    /// when neither port is known.
    /// </summary>
    private SerialPortIO WorkingPort
    {
        get
        {
            lock (portLocker)
            {
                SerialPortIO result = null;
                if (interfacePortData != null)
                {
                    result = GetComPort(interfacePortData);
                }

                if (result is null && modemPortData != null)
                {
                    result = GetComPort(modemPortData);
                }

                return result;
            }
        }
    }

    /// <summary>
    /// Banked bytes plus the live session's sent and received bytes. Example: 10,000 banked and a
    /// session of 2,000 out and 3,000 in gives 15,000. Any error falls back to the banked total.
    /// </summary>
    public long CurrentTrafficUsage
    {
        get
        {
            try
            {
                var rasconnection = CurrentConnection;
                if (rasconnection == null)
                {
                    return savedTrafficUsage;
                }

                var stats = rasconnection.GetConnectionStatistics();
                return stats.BytesTransmitted + stats.BytesReceived + savedTrafficUsage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{Message}", ex.Message);
            }

            return savedTrafficUsage;
        }
    }

    public bool ProvideRealtimeData { get => provideRealtimeData; set => provideRealtimeData = value; }

    /// <summary>
    /// The order matters. Modem type comes first because it gates the SIM and USSD queries. The
    /// IMSI sets MCC/MNC, which select GprsSetting. USSD encoding must be known before balance and
    /// phone number are requested.
    /// </summary>
    private void UpdateDeviceInfo(SerialPort port)
    {
        Logger.Debug("Обновляем информацию о модеме {0}", Name);
        if (port == null)
        {
            Logger.Error("Не удалось обновить информацию. Порт для модема {0} не найден или занят другим устройством.", Name);
            return;
        }

        // Each identity value below tries the generic command first and then the alternative
        // AT+C... form. A value is null when neither answers.
        DetectModemType(port);

        Manufacturer = GetCommandResponse(port, "AT+GMI", "AT+CGMI");
        Model = GetCommandResponse(port, "AT+GMM", "AT+CGMM");
        Revision = GetCommandResponse(port, "AT+GMR", "AT+CGMR");
        IMEI = GetCommandResponse(port, "AT+GSN", "AT+CGSN");
        // Sets MCC, MNC and Msin as a side effect when the reply is exactly 15 characters.
        IMSI = RawCommandResult(ATCommand.Send(port, "AT+CIMI", echo: false, isCommandMustBeCorrect: true));
        ICCID = GetCommandResponse(port, "AT^ICCID?", "AT^SCID");
        if (!IsCDMAModem)
        {
            ParseSimStatus(ATCommand.Send(port, "AT+CPIN?", echo: false, isCommandMustBeCorrect: true));
        }

        LogDiagnosticData(port);

        // The slot query runs until it completes once without an exception.
        if (!simSlotsDetected)
        {
            DetectAvailableSimSlots(port);
            if (IsMultiSim)
            {
                Logger.Information("Модем с поддержкой нескольких сим-карт");
            }
        }

        // With no GPRS setting for this MCC/MNC, the init string, operator name and CDMA MCC/MNC
        // stay unchanged.
        var gprsSetting = GprsSetting;
        if (gprsSetting != null)
        {
            UpdateInitializationString();
            OperatorName = gprsSetting.Name;

            var commonInfo = $"Модем: {Name}, Оператор: {OperatorName}, IMEI: {IMEI}, IMSI: {IMSI}";

            if (string.IsNullOrEmpty(ICCID))
            {
                Logger.Information(commonInfo);
                Logger.Information("Модем не поддерживает команду на получение ICCID");
            }
            else
            {
                Logger.Information("{0}, ICCID: {1}", commonInfo, ICCID);
            }

            // CDMA modems have no IMSI split, so MCC and MNC come from the matched GPRS setting
            // instead.
            if (IsCDMAModem)
            {
                MCC = gprsSetting.MCC;
                MNC = gprsSetting.MNC;
            }
        }
        else
        {
            Logger.Error("Не удалось найти подходящий конфиг для gprs. Модем {0}", Name);
        }

        TestUSSDEncoding(port);
        Balance = GetBalance(port);
        PhoneNumber = GetPhoneNumber(port);
    }

    /// <summary>
    /// Parses a reply such as "+QDSIM: (2,1)" into the sorted array {1,2}. An unsupported command
    /// leaves availableSimSlots unchanged but still marks detection as done.
    /// </summary>
    private void DetectAvailableSimSlots(SerialPort port)
    {
        try
        {
            var response = ATCommand.Send(port, "AT+QDSIM=?", echo: false, isCommandMustBeCorrect: true);
            if (response.IsCorrect)
            {
                var matches = Regex.Match(response.Response, @"\+QDSIM: \(([\d,]+)\)");
                if (matches.Success)
                {
                    var simStr = matches.Groups[1].Value;

                    availableSimSlots = simStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.ToInt()).OrderBy(o => o).ToArray();
                    Logger.Information("Доступные сим-карты: {0}", simStr);
                }
            }

            simSlotsDetected = true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message);
        }
    }

    private void LogDiagnosticData(SerialPort port)
    {
        Logger.Information("CFUN={0}", RawCommandResult(ATCommand.Send(port, "AT+CFUN?", echo: false, isCommandMustBeCorrect: true)));
        //Команда AT+IPR возвращает скорость подключения к модему.
        //Полезна при тестировании новых алгоритмов,
        //позволяет проследить, с какой скоростью общается оборудование
        Logger.Information("IPR={0}", RawCommandResult(ATCommand.Send(port, "AT+IPR?", echo: false, isCommandMustBeCorrect: true)));
    }

    /// <summary>
    /// Sends AT+GCAP up to four times, one second apart, until a correct reply arrives. A modem
    /// never answering is treated as GSM. A correct reply without "CGSM" means CDMA.
    /// </summary>
    private void DetectModemType(SerialPort port)
    {
        var countOfGCAPExecutions = 0;
        var gCapResult = ATCommand.Send(port, "AT+GCAP", echo: false, isCommandMustBeCorrect: true);
        while (countOfGCAPExecutions < 3)
        {
            if (gCapResult.IsCorrect)
            {
                break;
            }

            Thread.Sleep(1000);
            countOfGCAPExecutions++;
            gCapResult = ATCommand.Send(port, "AT+GCAP", echo: false, isCommandMustBeCorrect: true);
        }

        if (!gCapResult.IsCorrect)
        {
            RawCommandResult(gCapResult);
        }

        isCDMA = gCapResult.IsCorrect && !gCapResult.Response.Contains("CGSM");
        Logger.Information("Тип модема: {0}", isCDMA ? "CDMA" : "GSM");
    }

    /// <summary>
    /// Probes with USSD code 1: plain text first, and PDU encoding only if plain text errors. The
    /// flag changes only on that second probe. The final AT+CUSD=2 ends any USSD session the probes
    /// opened.
    /// </summary>
    private void TestUSSDEncoding(SerialPort port)
    {
        if (port == null || IsCDMAModem)
        {
            return;
        }

        try
        {
            var testSimpleCommand = ATCommand.Send(port, string.Format("AT+CUSD=1,{0},15", 1), false, isCommandMustBeCorrect: true);

            if (testSimpleCommand.Status == ATCommandResult.Error)
            {
                var testPduCommand = ATCommand.Send(port, string.Format("AT+CUSD=1,{0},15", "1".ToPdu()), false, isCommandMustBeCorrect: true);
                usePduEncoding = testPduCommand.IsCorrect;
            }

            ATCommand.Send(port, "AT+CUSD=2", echo: false, isCommandMustBeCorrect: true);
        }
        catch (Exception ex)
        {
            Logger.Error("Error detecting ussd encoding: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Stores cell data and signal level for the cached properties and logs the signal level.
    /// </summary>
    private void UpdateDeviceStatus(SerialPort port)
    {
        if (port == null)
        {
            return;
        }

        LocationData = GetCellData(port);
        SignalQuality = GetSignalLevel(port);

        var builder = new StringBuilder();
        builder.AppendFormat("Уровень сигнала: {0}", SignalQuality);
        Logger.Information($"{Name}: {builder}");
    }

    /// <summary>
    /// Timer callback: refreshes and logs the cached balance on a freshly opened port, and only
    /// warns on failure so the timer keeps running.
    /// </summary>
    private void UpdateBalance(object state)
    {
        try
        {
            using var port = WorkingPort;
            if (port == null)
            {
                return;
            }

            Balance = GetBalance(port.InternalPort);

            if (!string.IsNullOrEmpty(Balance))
            {
                Logger.Information("Баланс:{0}", Balance);
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(ex.Message, ex);
        }
    }

    /// <summary>
    /// Returns the AT^SMONC reply when the modem supports it. Otherwise it builds
    /// "MCC,MNC,LAC,CellId" from AT+COPS in numeric format and AT+CREG in extended mode.
    /// </summary>
    private string GetCellData(SerialPort port)
    {
        //\"20220211 20 58 35 3D 49 12 C2 03 25 00 04 Y 24 03 03 80 03 99 00 03 114 02 1354 02 15 9 -84 1549 -14 06 2 4\"

        var sMonResult = ATCommand.Send(port, "AT^SMONC", true, TimeSpan.FromSeconds(10), isCommandMustBeCorrect: true);

        if (sMonResult.IsCorrect)
        {
            return sMonResult.Response;
        }

        //Включаем режим расширенный информации
        ATCommand.Send(port, "AT+CREG=2", true, TimeSpan.FromSeconds(2), isCommandMustBeCorrect: true);
        //Выключаем уведомления
        _ = ATCommand.Send(port, "AT^CURC=0", true, TimeSpan.FromSeconds(2), isCommandMustBeCorrect: true);
        _ = ATCommand.Send(port, "AT+COPS=3,2", true, TimeSpan.FromSeconds(2), isCommandMustBeCorrect: true);
        var copsResult = ATCommand.Send(port, "AT+COPS?", true, TimeSpan.FromSeconds(2), isCommandMustBeCorrect: true);
        if (!copsResult.IsCorrect)
        {
            return string.Empty;
        }

        // +CREG is taken off the ignore list only for this query, so that its reply is returned,
        // and is put back right after.
        ATCommand.DeleteCommandFromIgnoreList("+CREG");
        //Получаем данные о сети и LAC
        var locationPinkResult = ATCommand.Send(port, "AT+CREG?", true, TimeSpan.FromSeconds(2), isCommandMustBeCorrect: true);
        ATCommand.AddCommandToIgnoreList("+CREG");
        // The two pattern removals keep the text between the first pair of quotes, the numeric
        // operator code; for example a reply ending in "12345" becomes "12345".
        var cops = copsResult.Response.RemoveAtPattern(@"^\+.*?\""", string.Empty);
        cops = cops.RemoveAtPattern(@"\"".*$", string.Empty);
        // Drops everything up to the second comma, keeping the LAC and cell id fields of the
        // extended CREG reply.
        var locationPink = locationPinkResult.Response.RemoveAtPattern(@"^.*?\,.*?\,", string.Empty);
        // Splits the operator code after three characters; "12345" with location "ABCD","1234"
        // gives 123,45,"ABCD","1234".
        var resultString = $"{cops.Substring(0, 3)},{cops.Substring(3)},{locationPink}";
        Logger.Information("MCC,MNC,LAC,CellId - " + resultString);
        return resultString;
    }

    /// <summary>
    /// Sends every balance USSD code from the GPRS setting and joins the replies with CRLF. It
    /// returns an empty string for CDMA, for a missing setting, or when all replies are empty.
    /// </summary>
    private string GetBalance(SerialPort port)
    {
        //Пока не нашли пример ответа на получение баланса для CDMA модемов
        if (IsCDMAModem)
        {
            return string.Empty;
        }

        const string delim = "\r\n";
        var sb = new StringBuilder();
        if (GprsSetting is { BalanceCommandsArray: { } arrayOfBalanceCommands })
        {
            foreach (var balanceCommand in arrayOfBalanceCommands)
            {
                sb.Append(GetBalanceForNumber(port, balanceCommand)).Append(delim);
            }
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Sends one USSD code with a 12 s timeout. On a non-empty reply it cancels the USSD session
    /// and returns the decoded clear text stripped of quotes and trailing newline characters, or
    /// else the raw reply.
    /// </summary>
    private string GetBalanceForNumber(SerialPort port, string number)
    {
        var cmd = string.Format("AT+CUSD=1,{0},15", Encode(number));

        var info = ATCommand.Send(port, cmd, true, TimeSpan.FromSeconds(12), isCommandMustBeCorrect: true);
        if (info.IsCorrect && !string.IsNullOrEmpty(info.Response))
        {
            ATCommand.Send(port, "AT+CUSD=2", false, isCommandMustBeCorrect: true);

            if (!string.IsNullOrEmpty(info.ResponseClearText))
            {
                return Decode(info.ResponseClearText.Trim('"').TrimEnd((Environment.NewLine).ToCharArray()));
            }

            return info.Response;
        }

        return string.Empty;
    }

    /// <summary>
    /// A one-argument call resolves to this overload rather than the one below, since C# prefers
    /// the candidate that needs no default argument. It returns the disabled message when retrieval
    /// is off in settings.
    /// </summary>
    private string GetPhoneNumber(SerialPort port)
    {
        //Пока не нашли пример ответа на получение номера телефона для CDMA модемов
        if (IsCDMAModem)
        {
            return string.Empty;
        }

        const string delim = "\r\n";
        var sb = new StringBuilder();

        if (!NetworkSettings.NeedGetPhoneNumberFromOperator)
        {
            return _phoneNumberRetrievalIsDisabledMessage;
        }

        // Each configured code is sent through the two-argument overload, and the results are
        // joined with CRLF.
        if (GprsSetting is { PhoneNumberCommandsArray: not null } && GprsSetting.PhoneNumberCommandsArray.Count() > 0)
        {
            foreach (var phoneNumberCommand in GprsSetting.PhoneNumberCommandsArray)
            {
                sb.Append(GetPhoneNumber(port, phoneNumberCommand)).Append(delim);
            }
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Decodes the USSD reply, then lets the converter detect its encoding, and returns the first
    /// phone-like match. Example: "Your number +1 234 56789" gives "+1 234 56789" after trimming.
    /// No match yields an empty string.
    /// </summary>
    private string GetPhoneNumber(SerialPort port, string number = "*161#")
    {
        var cmd = string.Format("AT+CUSD=1,{0},15", Encode(number));

        var info = ATCommand.Send(port, cmd, true, TimeSpan.FromSeconds(20), isCommandMustBeCorrect: true);
        if (info.IsCorrect && !string.IsNullOrEmpty(info.Response))
        {
            var decodedResponse = PduConverter.DetectEncodingAndDecode(Decode(info.ResponseClearText));

            // Optional plus, one to three digits, then groups of 3–4 and 4–5 digits, with optional
            // '-', '.' or space separators.
            var phoneMatch = Regex.Match(decodedResponse, @"\s*\+?\s*\d{1,3}[-.\s]?\d{3,4}[-.\s]?\d{4,5}\s*", RegexOptions.Multiline);
            ATCommand.Send(port, "AT+CUSD=2", false, isCommandMustBeCorrect: true);
            return phoneMatch.Value?.Trim('\n', '"');
        }

        return string.Empty;
    }

    /// <summary>
    /// Maps the first +CSQ number from 0–31 to a percentage with integer division. Example: 20
    /// gives 2000/31 = 64. Any value above 31 gives 0, and a failed query gives 0.
    /// </summary>
    private int GetSignalLevel(SerialPort port)
    {
        var response = ATCommand.Send(port, "AT+CSQ", false, isCommandMustBeCorrect: true);
        if (response.Status == ATCommandResult.Ok)
        {
            var hexa = response.Response;
            var pattern = new Regex(@"(\d{1,2}),\s{0,}(\d{1,2})");
            if (pattern.IsMatch(hexa))
            {
                var match = pattern.Match(hexa);
                var rssi = Convert.ToInt32(match.Groups[1].ToString());
                if (rssi > 31)
                {
                    return 0;
                }
                return rssi * 100 / 31;
            }
        }
        return 0;
    }

    /// <summary>
    /// Проверяет, отвечает ли модем/порт на AT-комманду
    /// </summary>
    /// <param name="port">SerialPort</param>
    /// <returns>True если ответ есть</returns>
    private bool IsAlive(SerialPortIO port)
    {
        // A closed or null port fails at once, without sending anything.
        if (!IsPortOpen(port))
        {
            return false;
        }

        var result = ATCommand.Send(port.InternalPort, "AT", echo: false, isCommandMustBeCorrect: true);
        return result.Status == ATCommandResult.Ok;
    }

    /// <summary>
    /// Only an Ok status returns the reply; anything else is logged with debug details and gives an
    /// empty string.
    /// </summary>
    private string RawCommandResult(ATCommand command)
    {
        if (command.Status == ATCommandResult.Ok)
        {
            return command.Response;
        }

        Logger.Warning("{0}: Некорректный результат команды {1}", Name, command);
        command.PrintDebugInfo();
        return string.Empty;
    }

    /// <summary>
    /// Tries the first command, then the alternative. It returns null when both fail or the send
    /// throws.
    /// </summary>
    private string GetCommandResponse(SerialPort port, string firstCommand, string secondCommand)
    {
        try
        {
            var result = ATCommand.Send(port, firstCommand, echo: false, isCommandMustBeCorrect: true);
            if (result.IsCorrect)
            {
                return result.Response;
            }

            var resultALT = ATCommand.Send(port, secondCommand, echo: false, isCommandMustBeCorrect: true);
            if (resultALT.IsCorrect)
            {
                return resultALT.Response;
            }

            Logger.Warning("Некорректный результат команды {0}", firstCommand);
            result.PrintDebugInfo();

            Logger.Information("Некорректный результат команды {0}", secondCommand);
            resultALT.PrintDebugInfo();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        return null;
    }

    /// <summary>
    /// A correct reply naming no PIN or PUK means Ready and a null reply means Missing. Otherwise the reply text
    /// is matched; text matching no case leaves the previous status unchanged.
    /// </summary>
    private void ParseSimStatus(ATCommand command)
    {
        var response = command.Response;
        Logger.Debug("Sim response: {0}, {1}", command.Response, command.IsCorrect);
        if (command.IsCorrect && response?.Contains("SIM P") != true)
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.Ready;
            return;
        }

        if (response == null)
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.Missing;
            return;
        }

        if (response.Contains("READY"))
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.Ready;
        }
        else if (response.Contains("SIM PIN") && !response.Contains("SIM PIN2"))
        {
            // The PIN check excludes "SIM PIN2" because that text also contains "SIM PIN"; PUK
            // uses the same rule.
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.PinNeeded;
        }
        else if (response.Contains("SIM PUK") && !response.Contains("SIM PUK2"))
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.PukNeeded;
        }
        else if (response.Contains("SIM PIN2"))
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.Pin2Needed;
        }
        else if (response.Contains("SIM PUK2"))
        {
            SimStatus = Galdelin.Kiosk.Modules.Connection.Data.WinData.SimStatus.Puk2Needed;
        }
    }

    private bool IsPortOpen(SerialPortIO port) => port != null && port.IsOpen;

    /// <summary>
    /// Finds this modem's phone-book entry by device and name. If there is none, it creates one,
    /// provided the device or any PPPoE device is present and a GPRS setting exists. It then
    /// enforces authentication options unless the entry is configured manually, and the
    /// default-gateway rule. It saves only when something changed, and returns null on any
    /// exception.
    /// </summary>
    private RasEntry CurrentRasEntry
    {
        get
        {
            try
            {
                var autoCreateChanges = false;
                var entry = dataProvider?.PhoneBook?.Entries?
                    .FirstOrDefault(o => IsDeviceEqual(o?.Device, Device) && o?.Name == Name);
                if (entry == null)
                {
                    if (!DeviceIsPresent && !RasDevice.GetDevices()?.Any(o => o?.DeviceType == RasDeviceType.PPPoE) is true
                        || GprsSetting == null)
                    {
                        return null;
                    }

                    //Удаляем старые соединения
                    dataProvider.PhoneBook.Entries.RemoveWhere(o => o?.Name == Name);
                    // Old entries with the same name are removed first, so the added entry does
                    // not clash with them by name.
                    var newentry = RasEntry.CreateDialUpEntry(Name, GprsSetting.Number, device);
                    ConfigureRasConnection(newentry);

                    dataProvider.PhoneBook.Entries.Add(newentry);
                    newentry.UpdateCredentials(new NetworkCredential(GprsSetting.Login, GprsSetting.Password));
                    entry = newentry;
                    autoCreateChanges = true;
                }

                var options = entry.Options;
                // Any of these options differing from the PAP-only layout makes
                // ConfigureRasConnection rewrite the entry.
                if (!dataProvider.IsConfiguredManually &&
                    (options.RequireEncryptedPassword ||
                     options.PreviewDomain ||
                     options.RequirePap is false ||
                     options.RequireSpap ||
                     options.RequireChap ||
                     options.RequireMSChap || options.RequireMSChap2))
                {
                    ConfigureRasConnection(entry);
                    autoCreateChanges = true;
                }

                // The default route goes through the modem only when UAC is off and route updating
                // is enabled. This runs after ConfigureRasConnection, so it can turn that method's
                // false back to true.
                if (dataProvider.IsUACEnabled || NetworkSettings.EnableRouteUpdating == false)
                {
                    if (entry.Options.RemoteDefaultGateway)
                    {
                        entry.Options.RemoteDefaultGateway = false;
                        autoCreateChanges = true;
                    }
                }
                else
                {
                    if (entry.Options.RemoteDefaultGateway == false)
                    {
                        entry.Options.RemoteDefaultGateway = true;
                        autoCreateChanges = true;
                    }
                }

                // Rebinds the entry to this device when it points to another device with a
                // different name or type.
                if (IsDeviceEqual(entry.Device, device) is false)
                {
                    entry.Device = device;
                    autoCreateChanges = true;
                }

                if (autoCreateChanges)
                {
                    entry.Update();
                    Logger.Information("Соединение {0} было обновлено", entry.Name);
                }

                return entry;
            }
            catch
            {
                return null;
            }
        }
    }

    #region RAS Connection

    /// <summary>
    /// Sets a PAP-only, no-redial, no-encryption-required layout with no dialing UI. It changes
    /// only the entry object; callers persist it with Update or by adding it to the phone book.
    /// </summary>
    private void ConfigureRasConnection(RasEntry entry)
    {
        Logger.Debug("Обновление RAS соедения {0}", entry.Name);
        entry.EncryptionType = RasEncryptionType.Optional;
        entry.IdleDisconnectSeconds = 0;
        entry.RedialPause = 0;
        entry.RedialCount = 0;
        entry.Options.CustomScript = false;
        entry.Options.DisableLcpExtensions = false;
        entry.Options.DoNotNegotiateMultilink = true;
        entry.Options.ModemLights = true;
        entry.Options.PreviewPhoneNumber = false;
        entry.Options.RemoteDefaultGateway = false;
        entry.Options.RequireEncryptedPassword = false;
        entry.Options.RequireDataEncryption = false;
        entry.Options.RequireMSEncryptedPassword = false;
        entry.Options.PreviewDomain = false;
        entry.Options.RequirePap = true;
        entry.Options.RequireChap = false;
        entry.Options.RequireSpap = false;
        entry.Options.RequireMSChap = false;
        entry.Options.RequireMSChap2 = false;
        entry.Options.ShowDialingProgress = false;
        entry.Options.SharePhoneNumbers = false;
        entry.Options.SharedPhoneNumbers = false;
        Logger.Debug("Обновление RAS соедения {0} завершено", entry.Name);
    }

    /// <summary>
    /// Closes any previous handle first. The number and credentials from the current GPRS setting
    /// replace those stored in the entry whenever a setting exists.
    /// </summary>
    private void Dial(RasEntry entry)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(nameof(entry));
        }

        if (currentRasHandle != null)
        {
            CloseCurrentHandle();
        }

        var number = entry.PhoneNumber;
        var credentials = entry.GetCredentials();
        if (GprsSetting is { } gprsSetting)
        {
            number = gprsSetting.Number;
            credentials = new NetworkCredential(gprsSetting.Login, gprsSetting.Password);
        }

        var dialer = new RasDialer()
        {
            EntryName = entry.Name,
            PhoneNumber = number,
            Credentials = credentials
        };

        // Blocks until the dial completes and keeps the handle for CurrentConnection and later
        // hang-up.
        currentRasHandle = dialer.Dial();
    }

    /// <summary>
    /// Disposes the port and logs instead of throwing, so CheckPort's finally block cannot fail.
    /// </summary>
    private void ClosePort(SerialPortIO port)
    {
        if (port is { })
        {
            try
            {
                port.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Closes and disposes the handle, but the field keeps the disposed object; IsHandleActive then
    /// reports it as closed.
    /// </summary>
    private void CloseCurrentHandle()
    {
        try
        {
            if (currentRasHandle != null)
            {
                currentRasHandle.Close();
                currentRasHandle.Dispose();
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, ex);
        }
    }

    private void CloseCurrentConnection()
    {
        try
        {
            var connectionToStop = CurrentConnection;
            // Hangs up with a 15 s timeout, and errors are logged at debug level only.
            connectionToStop?.HangUp(15000, true);
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, ex);
        }
    }

    /// <summary>
    /// Timer callback: stores the live session's total without banking it, so the value is replaced
    /// each second and not summed.
    /// </summary>
    private void SaveCurrentSeanceTrafficUsage()
    {
        try
        {
            var activeConnection = CurrentConnection;
            if (activeConnection is not null)
            {
                var stats = activeConnection.GetConnectionStatistics();
                lock (trafficSaveTimer)
                {
                    if (trafficSaveTimer.Enabled)
                    {
                        lastSeanceTrafficUsage = stats.BytesReceived + stats.BytesTransmitted;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, ex);
        }
    }

    /// <summary>
    /// Banks the live session's bytes and zeroes the per-second snapshot, so a later OnDisconnected
    /// adds 0 and does not count them twice.
    /// </summary>
    private void SaveCurrentTrafficStatistic()
    {
        try
        {
            var activeConnection = CurrentConnection;
            if (activeConnection is not null)
            {
                lock (trafficSaveTimer)
                {
                    trafficSaveTimer.Stop();
                }

                var stats = activeConnection.GetConnectionStatistics();
                savedTrafficUsage += stats.BytesReceived + stats.BytesTransmitted;

                Logger.Debug("Clear seance traffic");
                lastSeanceTrafficUsage = 0;
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, ex);
        }
    }

    #endregion RAS Connection

    #region Helpers

    private string Encode(string data) => usePduEncoding ? data.ToPdu() : data;

    private string Decode(string data) => usePduEncoding ? data.FromPdu() : data;

    /// <summary>
    /// Opens the port at its recorded baud without probing it, unlike the name-based overload
    /// below.
    /// </summary>
    private SerialPortIO GetComPort(SerialPortData data)
    {
        if (data == null)
        {
            return null;
        }

        return GetPortInternal(data.PortName, data.BaudRate);
    }

    /// <summary>
    /// Reserves the port name, then tries the cached speed and then each PredefindedPorts speed,
    /// caching the first that answers "AT". If none answers, the reservation is released and null
    /// is returned. Ports that fail CheckPort are closed by it.
    /// </summary>
    private SerialPortIO GetComPort(string name)
    {
        SerialPortManager.ReservePort(name);
        if (workingPortSpeeds.ContainsKey(name))
        {
            var port = GetPortInternal(name, workingPortSpeeds[name]);
            if (CheckPort(port))
            {
                return port;
            }
        }

        foreach (var speed in PredefindedPorts)
        {
            var port = GetPortInternal(name, speed);
            if (CheckPort(port))
            {
                if (workingPortSpeeds.ContainsKey(name))
                {
                    workingPortSpeeds[name] = speed;
                }
                else
                {
                    workingPortSpeeds.Add(name, speed);
                }

                return port;
            }
        }

        SerialPortManager.ReleasePort(name);
        return null;
    }

    /// <summary>
    /// Opens 8 data bits, one stop bit, no parity. A construction failure is logged and yields
    /// null.
    /// </summary>
    private SerialPortIO GetPortInternal(string name, int baudRate)
    {
        try
        {
            var settings = new SerialPortConfig(name, baudRate, 8, StopBits.One, Parity.None, true, true);
            var port = new SerialPortIO(settings);
            return port;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        return null;
    }

    /// <summary>
    /// The main port only has to answer "AT". The extra ports must also give a correct AT+GMI, and
    /// the first such port becomes the interface port. Each probe port is disposed right away; only
    /// its name and baud are kept.
    /// </summary>
    private void InitializeSerial(IEnumerable<string> additionalSerialsToCheck)
    {
        using (var port = GetComPort(modemAttachedSerialName))
        {
            if (CheckPort(port))
            {
                modemPortData = new SerialPortData()
                {
                    BaudRate = port.BaudRate,
                    PortName = port.PortName
                };
            }
        }

        foreach (var serial in additionalSerialsToCheck)
        {
            using (var port = GetComPort(serial))
            {
                if (CheckPort(port))
                {
                    var result = ATCommand.Send(port.InternalPort, "AT+GMI", echo: false, isCommandMustBeCorrect: true);
                    if (result.IsCorrect)
                    {
                        interfacePortData = new SerialPortData()
                        {
                            BaudRate = port.BaudRate,
                            PortName = port.PortName
                        };
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A port that is not alive, or whose check throws, is closed here, so callers only receive
    /// ports that answered.
    /// </summary>
    private bool CheckPort(SerialPortIO port)
    {
        if (port == null)
        {
            return false;
        }

        var isPortAlive = false;
        try
        {
            isPortAlive = IsAlive(port);
            return isPortAlive;
        }
        catch (Exception ex)
        {
            Logger.Error($"Ошибка проверки порта {port.PortName}: {ex.Message}", ex);
            return false;
        }
        finally
        {
            if (!isPortAlive)
            {
                ClosePort(port);
            }
        }
    }

    /// <summary>
    /// Reads AttachedTo, the modem's main COM port, and reserves it, then returns MatchingDeviceId
    /// or null. It needs a registry key whose FriendlyName equals Name.
    /// </summary>
    private string DetectDeviceParameters()
    {
        var key = FindModemRegistryKey(Name, false);
        modemAttachedSerialName = key.GetValue("AttachedTo").ToString();

        Logger.Debug("Найден модем {0} на порту {1}", Name, modemAttachedSerialName);

        SerialPortManager.ReservePort(modemAttachedSerialName);
        var deviceId = key.GetValue("MatchingDeviceId");
        string resutl = null;
        if (deviceId != null)
        {
            resutl = deviceId.ToString();
        }

        key.Close();
        return resutl;
    }

    /// <summary>
    /// Writes the GPRS init command to the modem's UserInit registry value only when it differs;
    /// any failure is logged.
    /// </summary>
    private void UpdateInitializationString()
    {
        try
        {
            var initString = GprsSetting.InitializeCommand;
            using var key = FindModemRegistryKey(Name, true);
            var value = key.GetValue("UserInit");
            if (!Equals(value, initString))
            {
                key.SetValue("UserInit", GprsSetting.InitializeCommand);
            }

            Logger.Information("InitializeCommand:{0}", initString);
        }
        catch (Exception ex)
        {
            Logger.Error("Не удалось обновить строку инициализации", ex);
        }
    }

    /// <summary>
    /// Finds the Enum instance of the modem under its matching device id by FriendlyName. It parses
    /// VID, PID and identity from it, then collects every COM PortName of sibling USB interfaces
    /// with the same VID/PID prefix and identity. It returns null when the instance or the USB
    /// branch is missing.
    /// </summary>
    private IEnumerable<string> FindCompositeSerialPorts(string deviceID)
    {
        if (string.IsNullOrEmpty(deviceID))
        {
            return null;
        }

        //Найдем родительское устройство по FriendlyName
        var parentKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\" + deviceID.ToUpper(), false);
        var keyName = string.Empty;
        if (parentKey != null)
        {
            foreach (var id in parentKey.GetSubKeyNames())
            {
                var idKey = parentKey.OpenSubKey(id, false);
                if (idKey != null && idKey.GetValue("FriendlyName").ToString() == Name)
                {
                    keyName = id;
                    break;
                }
            }
        }

        if (string.IsNullOrEmpty(keyName))
        {
            Logger.Information("Не удалось найти составное устройство {0}", Name);
            return null;
        }

        var childDeviceID = $"{deviceID}\\{keyName}";
        var childDeviceInfo = USBDeviceInfo.Parse(childDeviceID);

        //Найдем составное устройство в ветке usb
        var enumUSBKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB", false);

        if (enumUSBKey is not null && childDeviceInfo is not null)
        {
            var childDevicePorts = new List<string>();
            // The prefix match also catches interface-specific keys that add suffixes after
            // vid_XXXX&pid_YYYY.
            var vidPids = enumUSBKey.GetSubKeyNames().Where(o => o.StartsWith(string.Format("vid_{0}&pid_{1}", childDeviceInfo.VID, childDeviceInfo.PID),
                StringComparison.InvariantCultureIgnoreCase)).ToArray();
            foreach (var vidPid in vidPids)
            {
                var vidPidKey = enumUSBKey.OpenSubKey(vidPid, false);
                if (vidPidKey is not null)
                {
                    var identityId = vidPidKey.GetSubKeyNames().FirstOrDefault(o => o.StartsWith(childDeviceInfo.IdentityID, StringComparison.InvariantCultureIgnoreCase));
                    if (identityId is not null)
                    {
                        var identityKey = vidPidKey.OpenSubKey(identityId, false);
                        if (identityKey is not null)
                        {
                            var deviceParamKey = identityKey.OpenSubKey("Device Parameters");
                            if (deviceParamKey is not null)
                            {
                                var portName = deviceParamKey.GetValue("PortName");
                                if (portName is not null && portName.ToString().StartsWith("com", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    childDevicePorts.Add(portName.ToString());
                                }
                            }
                        }
                    }
                }
            }

            return childDevicePorts;
        }

        return null;
    }

    /// <summary>
    /// Scans the numeric subkeys of the modem class key and returns the first whose FriendlyName
    /// equals name, opened writable when asked. The caller must close the returned key.
    /// </summary>
    private RegistryKey FindModemRegistryKey(string name, bool writable = false)
    {
        using var modemsKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Class\\{4d36e96d-e325-11ce-bfc1-08002be10318}");
        if (modemsKey != null)
        {
            foreach (var id in modemsKey.GetSubKeyNames())
            {
                if (int.TryParse(id, out var num))
                {
                    var idKey = modemsKey.OpenSubKey(id, writable);
                    if (idKey != null && idKey.GetValue("FriendlyName").ToString() == name)
                    {
                        return idKey;
                    }

                    idKey?.Close();
                }
            }
        }

        return null;
    }

    #endregion Helpers

    #region Properties

    public string OperatorName { get; private set; }

    public string IMEI { get; private set; }
    public string ICCID { get; private set; }

    /// <summary>
    /// Setting a 15-character IMSI also sets MCC, MNC and Msin. Example: "123456789012345" gives
    /// MCC "123", MNC "45" and Msin "6789012345". Other lengths leave them unchanged.
    /// </summary>
    public string IMSI
    {
        get => imsi;
        private set
        {
            imsi = value;
            if (!string.IsNullOrEmpty(imsi) && imsi.Length == 15)
            {
                MCC = imsi.Substring(0, 3);
                MNC = imsi.Substring(3, 2);
                Msin = imsi.Substring(5);
            }
        }
    }

    public string Manufacturer { get; private set; }
    public string Model { get; private set; }
    public string Revision { get; private set; }

    public string MCC { get; private set; }
    public string MNC { get; private set; }

    public string Msin { get; private set; }

    /// <summary>
    /// With realtime data on, each read queries the modem through a freshly opened port; otherwise
    /// it returns the value stored by UpdateDeviceStatus.
    /// </summary>
    public string LocationData
    {
        get
        {
            if (ProvideRealtimeData)
            {
                using var port = WorkingPort;
                if (port == null)
                {
                    return locationData;
                }

                return GetCellData(port.InternalPort);
            }

            return locationData;
        }
        private set => locationData = value;
    }

    /// <summary>
    /// Realtime reads send AT+CSQ each time; cached reads return the level from the last
    /// UpdateDeviceStatus.
    /// </summary>
    public int SignalQuality
    {
        get
        {
            if (ProvideRealtimeData)
            {
                using var port = WorkingPort;
                if (port == null)
                {
                    return signalQuality;
                }

                return GetSignalLevel(port.InternalPort);
            }

            return signalQuality;
        }
        private set => signalQuality = value;
    }

    /// <summary>
    /// Realtime reads send the balance USSD codes each time, which can take up to 12 s per code.
    /// </summary>
    public string Balance
    {
        get
        {
            if (ProvideRealtimeData)
            {
                using var port = WorkingPort;
                if (port == null)
                {
                    return balance;
                }

                return GetBalance(port.InternalPort);
            }

            return balance;
        }
        private set => balance = value;
    }

    /// <summary>
    /// When retrieval is off in settings, the disabled message is returned. With realtime data on,
    /// the number is queried on every read. Otherwise it is queried only while the cached value is
    /// empty and a port can be opened.
    /// </summary>
    public string PhoneNumber
    {
        get
        {
            if (!NetworkSettings.NeedGetPhoneNumberFromOperator)
            {
                return _phoneNumberRetrievalIsDisabledMessage;
            }

            if (ProvideRealtimeData)
            {
                using var port = WorkingPort;
                if (port == null)
                {
                    return _phoneNumber;
                }

                var phone = GetPhoneNumber(port.InternalPort);
                if (!string.IsNullOrEmpty(phone)) //на МТС нет короткого номера
                {
                    _phoneNumber = phone;
                }

                return phone;
            }
            else
            {
                if (string.IsNullOrEmpty(_phoneNumber))
                {
                    using var port = WorkingPort;
                    if (port == null)
                    {
                        return _phoneNumber;
                    }

                    _phoneNumber = GetPhoneNumber(port.InternalPort);
                }

                return _phoneNumber;
            }
        }
        private set => _phoneNumber = value;
    }

    public RasDevice Device => device;

    public string Id => device.Name;

    NetworkInterfaceType INetworkDevice.Type => NetworkInterfaceType.GenericModem;

    /// <summary>
    /// The casts assume non-negative values; SignalQuality is 0–100 and traffic counts only grow.
    /// </summary>
    uint INetworkDevice.SignalQuality => (uint)SignalQuality;

    ulong INetworkDevice.CurrentTrafficUsage => (ulong)CurrentTrafficUsage;

    public string EMEI => IMEI;

    public string Mode => string.Empty;

    #endregion Properties

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    private readonly string _phoneNumberRetrievalIsDisabledMessage = "Phone number retrieval is disabled";
    private readonly SettingsConfig.SettingsManager _settingsManager;
    private Timer _timer;

    /// <summary>
    /// Stops the per-second snapshot and banks the last one, covering connections that ended
    /// without DisconnectAsync.
    /// </summary>
    public void OnDisconnected()
    {
        trafficSaveTimer.Stop();
        Logger.Debug("{0} Сохранение трафика по сеансу: текущий {1}, добавлено: {2}", Name, savedTrafficUsage, lastSeanceTrafficUsage);
        savedTrafficUsage += lastSeanceTrafficUsage;
    }

    #endregion Events

    public override string ToString() => $"Name: {Name}, Status:{Status}";

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is ModemInterface && Equals((ModemInterface)obj);
    }

    /// <summary>
    /// Hashes the same device used by Equals, with 0 for a null device.
    /// </summary>
    public override int GetHashCode() => device == null ? 0 : device.GetHashCode();

    public static bool operator ==(ModemInterface left, ModemInterface right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(ModemInterface left, ModemInterface right)
    {
        return !Equals(left, right);
    }

    /// <summary>
    /// Compares by name and device type only; null on either side is never equal.
    /// </summary>
    public static bool IsDeviceEqual(RasDevice device1, RasDevice device2)
    {
        if (device1 == null || device2 == null)
        {
            return false;
        }

        return device1.Name == device2.Name && device1.DeviceType == device2.DeviceType;
    }

    /// <summary>
    /// Affects only the next DisconnectAsync, which clears it again.
    /// </summary>
    public void DoNotCloseConnection() => _doNotCloseConnection = true;

    public async Task<bool> SetPriorityAsync(int priority)
    {
        // Установка приоритета для текущего модема не реализована
        return true;
    }

    /// <summary>
    /// Disposing hangs up the connection through Uninitialize and disposes the balance and traffic
    /// timers.
    /// </summary>
    public void Dispose()
    {
        Uninitialize();
        _timer?.Dispose();
        trafficSaveTimer.Dispose();
    }

    /// <summary>
    /// Runs the action with the connection dropped. An Online connection is disconnected first and
    /// reconnected in finally, even when the action throws. A failed 5 s wait for the shared lock
    /// is only logged: the action still runs, and Exit is called only when the lock was taken.
    /// </summary>
    public async Task SafeRunCommandAsync(Action<IModemNetworkDevice> action, CancellationToken token = default)
    {
        var lockTaken = Monitor.TryEnter(_safeCommandLock, SafeCommandLockTimeoutMs);
        if (!lockTaken)
        {
            Logger.Information("Не вдалося отримати блокування.");
        }

        var needConnect = false;

        try
        {
            if (Status == Interfaces.Network.Enums.NetworkStatus.Online)
            {
                await DisconnectAsync();
                needConnect = true;
            }

            action?.Invoke(this);
        }
        finally
        {
            if (needConnect)
            {
                Logger.Information("Підключення...");
                await ConnectAsync();
            }

            if (lockTaken)
            {
                Monitor.Exit(_safeCommandLock);
            }
        }
    }

    /// <summary>
    /// Opens a fresh port, sends either a USSD code or a raw AT command with a default 10 s
    /// timeout, and returns success with the sender's error text. A thrown exception returns false
    /// with its message.
    /// </summary>
    public async Task<(bool, string)> SendCommandAsync(ATCommandData commandData, CancellationToken token = default)
    {
        var error = default(string);

        try
        {
            using var port = WorkingPort;
            if (port?.InternalPort is null)
            {
                error = "Не вдалося відкрити порт.";
                return await Task.FromResult((false, error));
            }

            var timeout = TimeSpan.FromSeconds(commandData.Timeout ?? 10);
            var command = commandData.Command;
            // A USSD code takes precedence over Command when both are set, and is sent with the
            // encoding chosen by TestUSSDEncoding.
            if (!string.IsNullOrEmpty(commandData.USSDCode))
            {
                return await Task.FromResult((ATCommandSender.SendUSSDCommand(port.InternalPort, commandData.USSDCode, usePduEncoding, out error, timeout), error));
            }

            return await Task.FromResult((ATCommandSender.SendCommand(port.InternalPort, command, out error, timeout), error));
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
            error = ex.Message;
        }

        return await Task.FromResult((false, error));
    }
    #endregion Modem status
}
