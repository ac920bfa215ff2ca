/*
 * Wraps a ModemManager modem reached over D-Bus as a network device and fills its identity,
 * operator, signal and location fields from cached property snapshots. InitializeAsync must run
 * first. It creates the modem proxy, reserves the modem's serial ports and creates proxies only
 * for the optional interfaces the modem exports. It also sets up a shared state stream that
 * reloads the properties on every state change. While the modem is registered and supports USSD, a
 * timer queries the balance and phone number with operator-specific USSD codes.
 * SafeRunCommandAsync runs an action while the connection is dropped, using one lock shared by
 * every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Modules.Connection.DBus;
using Galdelin.Kiosk.Modules.Connection.DBus.Introspect;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.ModemManager1;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.Utility;
using Galdelin.Kiosk.Modules.Connection.Tools;
using Galdelin.Kiosk.Modules.Connection.Tools.Converter;
using SettingsConfig;
using Microsoft.Extensions.Logging;
using Tmds.DBus;
using Utilities;
using static Interfaces.Network.Enums.NetworkStatus;
using Interfaces.Network.Enums;
using static Interfaces.Network.Enums.InterfaceType;
using static System.IO.Ports.SerialPort;
using ModemProperties = Galdelin.Kiosk.Modules.Connection.DBus.Services.ModemManager1.ModemProperties;
using PPPSettings = SettingsConfig.PPPSettings;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices;

internal class ModemNetworkDevice : NetworkDevice, IModemNetworkDevice
{
    public ModemNetworkDevice(
        ILoggerFactory loggerFactory,
        INetworkManager networkManager,
        INMDevice device,
        SettingsManager settingsManager)
        : base(loggerFactory, networkManager, device, settingsManager)
    {
    }

    /// <summary>
    /// Optional-interface proxies stay null when the modem does not export that interface; only
    /// _mmModem is created unconditionally by InitializeAsync.
    /// </summary>
    private IMMModem? _mmModem;
    private IMMModem3gpp? _mmModem3Gpp;
    private IMMModemUssd? _mmModemUssd;
    private IMMModemLocation? _mmModemLocation;

    /// <summary>
    /// UpdateModemProperties replaces these snapshots wholesale; until the first load, the getters
    /// return null, empty or 0.
    /// </summary>
    private ModemProperties? _modemProperties;
    private Modem3gppProperties? _modem3GppProperties;
    private ModemSimProperties? _modemSimProperties;
    private ModemLocationProperties? _modemLocationProperties;

    private PPPSettings.GprsSetting GprsSetting => GetGPRSSettings(MCCMNC);
    /// <summary>
    /// Static, so one lock serializes SafeRunCommandAsync across every modem instance in the
    /// process.
    /// </summary>
    private static readonly SemaphoreSlim _safeCommandLock = new(1, 1);

    private const int SafeCommandLockTimeoutMs = 5000;
    private const int SafeCommandLockConnectTimeoutMs = 30000;
    private const int UssdInterval = 2000;

    private string? _balance;
    private string? _phoneNumber;
    /// <summary>
    /// Stored as the phone number when getting it from the operator is turned off in settings.
    /// </summary>
    private readonly string _phoneNumberRetrievalIsDisabledMessage = $"Phone number retrieval is disabled";
    /// <summary>
    /// Port names reserved during initialization, kept so Dispose releases the same ones.
    /// </summary>
    private readonly List<string> _ports = [];
    private string _attachedPort = string.Empty;

    #region Overrides of NetworkDevice

    /// <summary>
    /// Falls back to the base name until properties load; afterwards manufacturer M and model X
    /// give "M X".
    /// </summary>
    public override string Name => _modemProperties == null
        ? base.Name
        : _modemProperties.Manufacturer + " " + _modemProperties.Model;

    public override string? Description
    {
        get
        {
            // When the operator code is longer than three characters, its remainder is returned
            // instead of the version and port text.
            if (!string.IsNullOrWhiteSpace(MNC))
                return MNC;

            return _modemProperties == null
                ? string.Empty
                : "Version: " + _modemProperties.Revision + " Port: " + _modemProperties.PrimaryPort;
        }
    }

    /// <summary>
    /// First element of the SignalQuality tuple, or 0 before properties are loaded.
    /// </summary>
    public override uint SignalQuality => _modemProperties?.SignalQuality.Item1 ?? 0;

    public override string? SerialNumber => _modemProperties?.DeviceIdentifier;

    /// <summary>
    /// Concatenates every location entry as "key: value;", so entries k1→a and k2→b give "k1: a;k2:
    /// b;"; null when no location snapshot exists.
    /// </summary>
    public override string? LocationData =>
        _modemLocationProperties?.Location.Aggregate(string.Empty,
            (s, pair) => s + $"{pair.Key}: {pair.Value};");

    /// <summary>
    /// The SIM's operator name is preferred; the 3GPP name is used when there is no SIM snapshot or
    /// its name is empty (ModemManager's answer for a SIM without one).
    /// </summary>
    public override string? OperatorName => string.IsNullOrEmpty(_modemSimProperties?.OperatorName)
        ? _modem3GppProperties?.OperatorName
        : _modemSimProperties.OperatorName;

    public override string? EMEI => _modem3GppProperties?.Imei;

    public override string? IMSI => _modemSimProperties?.Imsi;

    public override string? Mode => _modemProperties?.CurrentCapabilities.ToString();

    public override string? Balance => _balance;

    public override string? PhoneNumber => _phoneNumber;

    string? IModemNetworkDevice.AttachedPort => _attachedPort;

    public override InterfaceType InterfaceType => InterfaceType.Modem;

    /// <summary>
    /// Null when the modem has no 3GPP interface or its properties have not been loaded yet.
    /// </summary>
    public string MCCMNC => _modem3GppProperties?.OperatorCode;

    /// <summary>
    /// Splits the operator code, so "12345" gives MCC "123" and MNC "45"; a three-character code
    /// gives an empty MNC, and shorter or missing codes give empty strings for both.
    /// </summary>
    public string MCC => !string.IsNullOrEmpty(MCCMNC) && MCCMNC.Length >= 3 ? MCCMNC.Substring(0, 3) : string.Empty;

    public string MNC => !string.IsNullOrEmpty(MCCMNC) && MCCMNC.Length > 3 ? MCCMNC.Substring(3) : string.Empty;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // The device's Udi serves as the ModemManager object path of this modem.
        var modemDBusPath = DeviceProperties.Udi;
        _mmModem =
            Tmds.DBus.Connection.System.CreateProxy<IMMModem>("org.freedesktop.ModemManager1", modemDBusPath);

        // Must follow proxy creation, since ReserveModemPorts reads the port list through
        // _mmModem.
        await ReserveModemPorts();

        // Lists the interfaces exported at the modem path, so optional proxies are created only
        // where they exist.
        var existsInterfaces = await DBusNodeVisitor.GetAsync("org.freedesktop.ModemManager1", modemDBusPath);

        if (existsInterfaces.Contains("org.freedesktop.ModemManager1.Modem.Modem3gpp"))
            _mmModem3Gpp =
                Tmds.DBus.Connection.System.CreateProxy<IMMModem3gpp>("org.freedesktop.ModemManager1", modemDBusPath);
        if (existsInterfaces.Contains("org.freedesktop.ModemManager1.Modem.Modem3gpp.Ussd"))
            _mmModemUssd =
                Tmds.DBus.Connection.System.CreateProxy<IMMModemUssd>("org.freedesktop.ModemManager1", modemDBusPath);

        if (existsInterfaces.Contains("org.freedesktop.ModemManager1.Modem.Location"))
            _mmModemLocation =
                Tmds.DBus.Connection.System.CreateProxy<IMMModemLocation>("org.freedesktop.ModemManager1", modemDBusPath);

        // Each subscription registers a D-Bus signal watch and returns its handle, so
        // unsubscribing removes the watch; only the new state is forwarded.
        IObservable<MMModemState> stateChangedObservable = Observable.Create<MMModemState>(async observer =>
            {
                return await _mmModem.WatchStateChangedAsync(
                    ((MMModemState oldState, MMModemState newState, MMModemStateChangeReason reason) tuple) =>
                        observer.OnNext(tuple.newState));
            })
            //terminate all observable
            .TakeUntil(Disposed);

        // StartWith seeds subscribers with the state read now, and Replay(1).RefCount shares one
        // signal watch between the property and balance pipelines while replaying the latest state
        // to the later subscriber.
        IObservable<MMModemState> stateChangedHotObservable = stateChangedObservable
            //emit current state
            .StartWith((await _mmModem.GetStateAsync()))
            .Do(state => Logger.LogInformation($"[{Name}] Current State: {state}"))
            //share subscription for filtering
            .Replay(1)
            .RefCount();

        // Every state, including the initial one, reloads all property snapshots.
        stateChangedHotObservable.SwitchMapTo(async _ =>
        {
            await UpdateModemProperties();

            return Unit.Default;
        }).Subscribe();

        if (_mmModemUssd != null)
        {
            // Ticks every BalanceCheckInterval minutes, with an immediate first tick from
            // StartWith(0), and stops once Disposed emits.
            var timer = Observable.Interval(TimeSpan.FromMinutes(NetworkSettings.BalanceCheckInterval))
                .StartWith(0L)
                .TakeUntil(Disposed)
                .Select(l => Unit.Default);

            // Periodic checks run only while the latest state is Registered; any other state maps
            // to a sequence that never emits, so checks pause until registration returns.
            stateChangedHotObservable
                .SwitchMapTo(state => state == MMModemState.Registered ? timer : Observable.Never<Unit>())
                .SwitchMapTo(UpdateBalanceAndPhoneAsync)
                .Subscribe()
                ;

            // One check runs right away regardless of modem state, in addition to the timer.
            await UpdateBalanceAndPhoneAsync(CancellationToken.None);
        }
    }

    private async Task UpdateModemProperties()
    {
        // Snapshots reload in sequence; a missing proxy clears its snapshot to null.
        _modemProperties = _mmModem == null ? null : await _mmModem.GetAllAsync();

        if (_modemProperties != null)
        {
            // A root SIM object path means no SIM is present, so the SIM properties are cleared
            // instead of queried.
            _modemSimProperties = _modemProperties.Sim.ObjectPath.IsRoot()
                ? null
                : await _modemProperties.Sim.GetAllAsync();
        }

        _modem3GppProperties = _mmModem3Gpp == null ? null : await _mmModem3Gpp.GetAllAsync();

        _modemLocationProperties = _mmModemLocation == null ? null : await _mmModemLocation.GetAllAsync();

        try
        {
            // A failure here is only logged, so the change notification below still fires.
            _attachedPort = _modemProperties?.PrimaryPort;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Помилка при отриманні порта модема.");
        }

        // The notification carries this method's name rather than a property name, so listeners
        // receive one event covering all modem properties.
        OnPropertyChanged(nameof(UpdateModemProperties));
    }

    protected override async Task UpdatePropertiesAsync()
    {
        await base.UpdatePropertiesAsync();

        await UpdateModemProperties();
    }

    #endregion

    private async Task<Unit> UpdateBalanceAndPhoneAsync(CancellationToken token)
    {
        if (_mmModemUssd == null || _mmModem3Gpp == null)
            return Unit.Default;

        // The operator code is read live rather than from the snapshot, so the settings match the
        // current network even before properties reload. A modem not registered yet has no
        // operator code, so no settings: its check waits for the registration's.
        var operatorCode = await _mmModem3Gpp.GetOperatorCodeAsync();
        var settings = GetGPRSSettings(operatorCode);
        if (settings == null)
            return Unit.Default;

        // Previous values are kept so a change notification is raised only when the balance or
        // phone number actually changes.
        var oldBalance = _balance;
        var oldPhone = _phoneNumber;
        //Баланс
        _balance = await SendUssdCommandsAsync(settings.BalanceCommandsArray!, token);

        //Номер телефону
        if (NetworkSettings.NeedGetPhoneNumberFromOperator)
        {
            _phoneNumber = await GetPhoneNumberAsync(settings.PhoneNumberCommandsArray!, token);
        }
        else
        {
            _phoneNumber = _phoneNumberRetrievalIsDisabledMessage;
        }
        
        if (oldBalance != _balance || oldPhone != _phoneNumber)
            OnPropertyChanged(nameof(UpdateBalanceAndPhoneAsync));

        return Unit.Default;
    }

    private async Task<string> SendUssdCommand(string ussdCode, CancellationToken token)
    {
        try
        {
            // A session that is not idle is cancelled first so a new request can be started.
            var state = await _mmModemUssd.GetStateAsync();
            if (state != MMModem3gppUssdSessionState.Idle)
                await _mmModemUssd!.CancelAsync();

            var ussdTask = _mmModemUssd!.InitiateAsync(ussdCode);

            // Waits at most 20 seconds; cancelling the token ends the wait the same way, because
            // the finished delay lets WhenAny return while the request is still pending.
            await Task.WhenAny(ussdTask, Task.Delay(TimeSpan.FromSeconds(20), token));
            // An unfinished request is cancelled on the modem and reported as an empty response.
            if (!ussdTask.IsCompleted)
            {
                await _mmModemUssd.CancelAsync();
                return string.Empty;
            }

            var response = await ussdTask;
            Logger.LogInformation($"[{Name}] USSD code ({ussdCode}) response: {response}");
            // Text that PduConverter.IsMeaningfulText rejects becomes empty, which the callers
            // treat as no answer.
            return PduConverter.IsMeaningfulText(response) ? response.Trim() : string.Empty;
        }
        catch (Exception e)
        {
            // Every failure is logged and ends as an empty string rather than an exception.
            Logger.LogWarning(e, "Failed send USSD command (" + ussdCode + ")");
        }

        return string.Empty;
    }

    private async Task<string> SendAtCommandAsync(string atCommand, CancellationToken token)
    {
        try
        {
            if (_mmModem == null)
            {
                throw new InvalidOperationException("Модем не ініціалізований!");
            }

            // The 20-second limit is passed as 20000 milliseconds; any failure, including an
            // uninitialized modem, yields an empty string.
            var response = await _mmModem.CommandAsync(atCommand, (uint)TimeSpan.FromSeconds(20).TotalMilliseconds);
            return response.Trim();
        }
        catch (Exception e)
        {
            Logger.LogError("Помилка при відправці AT-команди (" + atCommand + "): " + e.Message);
            return string.Empty;
        }
    }
    
    public async Task<string> SendUssdAtCommandAsync(string ussdCode, CancellationToken token)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(ussdCode))
            {
                throw new ArgumentException("USSD-код не може бути порожнім!", nameof(ussdCode));
            }

            // Only digits, '*', '#' and '+' pass, which also keeps quotes out of the AT command
            // built below.
            if (!Regex.IsMatch(ussdCode, @"^[0-9*#+]+$"))
            {
                throw new ArgumentException("USSD-код містить недопустимі символи!", nameof(ussdCode));
            }
            
            Logger.LogInformation("Надсилання USSD-запиту через AT-команду: " + ussdCode);

            // For ussdCode "*123#" this builds AT+CUSD=1,"*123#",15.
            var atCommand = "AT+CUSD=1,\"" + ussdCode + "\",15";

            // AT+CUSD=1,"*101#",15
            var response = await SendAtCommandAsync(atCommand, token);

            if (string.IsNullOrWhiteSpace(response))
            {
                Logger.LogWarning("Немає відповіді на USSD-запит (" + ussdCode + ").");
                return string.Empty;
            }

            return DecodeUssdResponse(response);
        }
        catch (Exception e)
        {
            // The validation errors thrown above also land here, so the caller gets an empty
            // string instead of an exception.
            Logger.LogError("Помилка при відправці USSD-запиту (" + ussdCode + "): " + e.Message);
            return string.Empty;
        }
    }
    
    public string DecodeUssdResponse(string response)
    {
        // Captures the quoted text and the data coding scheme after it in
        // "+CUSD: <status>,"<text>",<scheme>"; without a match the raw response is returned
        // unchanged.
        var match = Regex.Match(response, @"\+CUSD:\s*\d+,\""(.*?)\"",\s*(\d+)");
        if (!match.Success)
        {
            Logger.LogWarning("Не вдалося визначити тип кодування USSD-відповіді.");
            return response;
        }

        int encoding = int.Parse(match.Groups[2].Value);
        string encodedText = match.Groups[1].Value;

        // Scheme 15 (0x0F, GSM 7-bit default alphabet) decodes with DecodeGsm7Bit and 72 (0x48,
        // UCS2) with DecodeUcs2; any other number returns the raw response, and a number too large
        // for int makes int.Parse throw.
        return encoding switch
        {
            15 => DecodeGsm7Bit(encodedText),
            72 => DecodeUcs2(encodedText),
            _ => response
        };
    }

    // **GSM 7-бітне декодування**
    public static string DecodeGsm7Bit(string hexData)
    {
        // The hex text becomes bytes that PduConverter unpacks before they are read as ASCII; a
        // null or empty byte result returns a fixed error message.
        var bytes = PduConverter.ConvertHexToBytes(hexData);
        if (bytes == null || bytes.Length == 0) return "Помилка декодування!";

        var unpacked = PduConverter.UnpackBytes(bytes);
        return Encoding.ASCII.GetString(unpacked); // Кодування в ASCII
    }

    // **UCS2 (UTF-16) декодування**
    public static string DecodeUcs2(string hexData)
    {
        var bytes = PduConverter.ConvertHexToBytes(hexData);
        if (bytes == null || bytes.Length == 0) return "Помилка декодування UCS2!";

        // Bytes are read as big-endian UTF-16, so hex "0041" gives "A".
        return Encoding.BigEndianUnicode.GetString(bytes); // UTF-16BE → UTF-16LE
    }

    /// <summary>
    /// Sends the codes one after another and joins the non-empty answers with line breaks; answers
    /// "A", "" and "B" give "A" and "B" on two lines, and all-empty answers give an empty string.
    /// </summary>
    private async Task<string> SendUssdCommandsAsync(IEnumerable<string> ussdCodes, CancellationToken token)
    {
        var sb = new StringBuilder();

        foreach (var ussdCode in ussdCodes)
        {
            var response = await SendUssdCommand(ussdCode, token);

            if (!string.IsNullOrEmpty(response))
            {
                sb.AppendLine(response);
            }
        }

        return sb.ToString().Trim();
    }

    private async Task<string> GetPhoneNumberAsync(IEnumerable<string> ussdCodes, CancellationToken token)
    {
        var sb = new StringBuilder();

        foreach (var ussdCode in ussdCodes)
        {
            var response = await SendUssdCommand(ussdCode, token);

            if (!string.IsNullOrEmpty(response))
            {
                // Keeps only the first phone-like match, including surrounding whitespace; "Nr 12
                // 3456 78901" yields "12 3456 78901" after the final trim, and responses without a
                // match are skipped.
                response = Regex.Match(response,
                        @"\s*\+?\s*\d{1,3}[-.\s]?\d{3,4}[-.\s]?\d{4,5}\s*",
                        RegexOptions.Multiline)
                    .Value;
                if (!string.IsNullOrEmpty(response))
                    sb.AppendLine(response);
            }
        }

        return sb.ToString().Trim();
    }

    private async Task ReserveModemPorts()
    {
        try
        {
            if (_mmModem != null)
            {
                (string, uint)[] ports = await _mmModem.GetPortsAsync();
                // A failure is only logged, so initialization continues with the ports handled
                // before it.
                foreach ((string, uint) tuple in ports)
                {
                    _ports.Add(tuple.Item1);
                    SerialPortManager.ReservePort(tuple.Item1);
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        // Releases every port recorded by ReserveModemPorts, after the base device has been
        // disposed.
        foreach (string port in _ports)
        {
            SerialPortManager.ReleasePort(port);
        }
    }

    public async Task SafeRunCommandAsync(Action<IModemNetworkDevice> action, CancellationToken token = default)
    {
        // Waits up to 5 seconds; when the lock is not obtained the action still runs, and the lock
        // is released only if it was taken.
        var lockTaken = await _safeCommandLock.WaitAsync(SafeCommandLockTimeoutMs);
        if (!lockTaken)
        {
            Logger.LogInformation("Не вдалося отримати блокування.");
        }

        var needConnect = false;
        try
        {
            //отключить модем
            if (Status == Connected)
            {
                await DisconnectAsync();
                needConnect = true;
            }

            // The action is synchronous and runs on the calling thread while the connection is
            // down; a null action is skipped.
            action?.Invoke(this);
        }
        finally
        {
            if (needConnect)
            {
                Logger.LogInformation("Підключення...");
                await ConnectAsync();
            }

            if (lockTaken)
                _safeCommandLock.Release();
        }
    }

    public async Task<(bool, string?)> SendCommandAsync(Garvifen.BusinessObjects.ATCommands.ATCommandData commandData,
        CancellationToken token = default)
    {
        string response = null;
        try
        {
            // A USSD code takes precedence over the AT command and is always reported as success,
            // even when the answer is empty.
            if (!string.IsNullOrEmpty(commandData.USSDCode))
            {
                response = await SendUssdCommand(commandData.USSDCode, token);
                return (true, response);
            }

            // Without a timeout the command gets 10 seconds, passed as 10000 milliseconds.
            var timeout = TimeSpan.FromSeconds(commandData.Timeout ?? 10);

            response =
                await _mmModem.CommandAsync(commandData.Command, (uint)timeout.TotalMilliseconds);
            return (true, response);
        }
        catch (Exception e)
        {
            // A failure returns false, with the exception message as the response text.
            Logger.LogError(e, e.Message);
            response = e.Message;
        }

        return (false, response);
    }
}
