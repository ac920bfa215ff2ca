/*
 * Keeps a kiosk online by choosing among wired, wireless and dial-up adapters and proving each
 * choice with a ping to the payment server. Hosted-service start runs InitializeInternal, which
 * captures default routes, lists adapters and modems, ranks them and sets a traffic baseline.
 * Start then launches the timers and a forced CheckAndConnect. CheckAndConnect is the one path
 * that connects, and timers, modem drop events and Start all lead into it. A semaphore and a
 * manual-reset event let only one check run at a time, and UpdateState turns each result into
 * connection and payment events. Shutdown stops the timers, records traffic, disposes the
 * interfaces and puts back the captured routes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.DB;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects.Enums;
using DotRas;
using Microsoft.Win32;
using Newtonsoft.Json;
using Polly;
using Serilog;
using ILogger = Serilog.ILogger;
using Galdelin.Kiosk.Modules.Connection.Data.WinData;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices.WindowsNetworkDevices;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using System.Threading;
using System.Reactive.Linq;
using Galdelin.Kiosk.Utilities.Common.DI;
using System.Timers;
using Interfaces.Network;
using Galdelin.Kiosk.Interfaces.Network.Event;
using Galdelin.Kiosk.Integration.Api;
using MediatR;
using System.Collections.ObjectModel;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using System.Globalization;
using Interfaces.Network.Enums;
using NetFwTypeLib;
using System.Diagnostics;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Windows;

using global::SettingsConfig.PPPSettings;
using global::SettingsConfig.Sections;
using SettingsConfig = global::SettingsConfig;

/// <summary>
/// One object serves as device manager, hosted service, property-change source and connection
/// communicator. StartAsync and StopAsync at the end drive its whole lifecycle.
/// </summary>
public class WindowsNetworkDeviceManager : INetworkDeviceManager, IHostedService, INotifyPropertyChanged, IConnectionCommunicator
{
    private static readonly ILogger Logger = Log.ForContext(typeof(WindowsNetworkDeviceManager));

    /// <summary>
    /// Joined to the settings folder by SavedRoutesPath. The file keeps the startup default routes,
    /// so they can be reused when a later read finds none.
    /// </summary>
    private const string SavedRouteFileName = "routes.json";
    /// <summary>
    /// Set to the negation of each check's result, and to true on an exception. When true, the next
    /// check reconnects even if an interface still reports itself active.
    /// </summary>
    private bool _previousConnectFailed;
    private bool _isConnected;
    /// <summary>
    /// Set by WriteRouteData before it touches the route table. RestoreInitialRoutes does nothing
    /// unless it is true, so routes are only rebuilt after this instance has changed them.
    /// </summary>
    private bool _isRoutesWritten;

    /// <summary>
    /// Shared wrapper list: LAN adapters are added during initialization and modems by
    /// SearchForModems. Reorder sorts it in place, and index 0 is the top-ranked entry that
    /// IsSecondaryInterfaceUsed compares against.
    /// </summary>
    private readonly List<INetworkInterfaceWrapper> _interfaces = new();
    /// <summary>
    /// Set at the end of InitializeInternal, even after a failure, and reset by Uninitialize.
    /// StartInternal blocks on it.
    /// </summary>
    private readonly ManualResetEvent _initializedEvent = new(false);
    /// <summary>
    /// Set only while InitializeInternal runs from Initialize, so a second Initialize call returns
    /// at once instead of starting again.
    /// </summary>
    private readonly ManualResetEvent _initializingEvent = new(false);
    /// <summary>
    /// Set for the length of Uninitialize. CheckAndConnect checks it before and after taking the
    /// semaphore, so no new connection work starts during shutdown.
    /// </summary>
    private readonly ManualResetEvent _uninitializingEvent = new(false);
    /// <summary>
    /// Starts signalled and is reset while CheckAndConnect works. IsConnectionInProgress reads it,
    /// and Uninitialize waits on it.
    /// </summary>
    private readonly ManualResetEvent _connectionCheckAllowEvent = new(true);
    private readonly object _initializeLocker = new();
    /// <summary>
    /// Allows one CheckAndConnect at a time, whether it comes from a timer, the RAS watcher or
    /// Start.
    /// </summary>
    private readonly SemaphoreSlim _connectionLocker = new(1,1);
    /// <summary>
    /// Taken with Monitor.TryEnter, so a modem search that overlaps a running one is skipped rather
    /// than queued.
    /// </summary>
    private readonly object _modemSearchLocker = new();
    private readonly object _connectionCounterLocker = new();
    /// <summary>
    /// Intervals come from settings in seconds. The constructor turns auto-reset off, so each
    /// handler restarts its own timer after its work and the gap is measured from the end of one
    /// run.
    /// </summary>
    private System.Timers.Timer _connectionCheckTimer = new(TimeSpan.FromSeconds(NetworkSettings.ConnectionCheckFrequency).TotalMilliseconds);
    private System.Timers.Timer _priorityCheckTimer = new(TimeSpan.FromSeconds(NetworkSettings.PriorityCheckFrequency).TotalMilliseconds);
    /// <summary>
    /// Created disabled. InitializeInternal sets its first interval to land near the end of the
    /// hour, and after the first firing it runs hourly.
    /// </summary>
    private System.Timers.Timer _trafficCounterTimer = new() {Enabled = false};
    private DateTime? _connectionLostTime;
    private readonly IPingService _pingService;
    private readonly IMediator _mediator;
    /// <summary>
    /// Cumulative byte counter at the last traffic report. UpdateTrafficUsage takes the difference
    /// from it to get the hourly amount.
    /// </summary>
    private ulong _previousTrafficUsage;
    private readonly IDBServerAddressManager _dbServerAddressManager = DependencyManager.Resolve<IDBServerAddressManager>();
    private IDBSettingsConfig _dbSettingsConfig;
    private X509Certificate2 _certificate;
    /// <summary>
    /// Null until IsUACEnabled first reads the registry; the result is cached for the life of the
    /// object.
    /// </summary>
    private bool? _isUacEnabled;
    private IDBTrafficManager _idbTrafficManager;
    private static SettingsConfig.SettingsManager _settingsManager;
    private volatile object _kioskApiClientLocker = new object();
    private readonly RasConnectionWatcher _rasConnectionWatcher;

    /// <summary>
    /// Resolved from the container on first use and cached after that.
    /// </summary>
    private IDBSettingsConfig DbSettingsConfig =>
        _dbSettingsConfig ?? (_dbSettingsConfig = DependencyManager.Resolve<IDBSettingsConfig>());

    /// <summary>
    /// Wires the three timer handlers but starts none of them. StartInternal starts the connection
    /// and traffic timers, and UpdateState starts and stops the priority timer.
    /// </summary>
    public WindowsNetworkDeviceManager(IPingService pingService, IMediator mediator)
    {
        _pingService = pingService;
        _mediator = mediator;
        _connectionCheckTimer.AutoReset = false;
        _connectionCheckTimer.Elapsed += ConnectionTimerFire;
        _priorityCheckTimer.AutoReset = false;
        _priorityCheckTimer.Elapsed += PriorityTimerFire;
        _trafficCounterTimer.AutoReset = false;
        _trafficCounterTimer.Elapsed += TrafficCounterTimerFire;
        // The watcher reports dial-up links coming up and dropping. Its handlers log the link, and
        // on a drop they re-run the connection check.
        _rasConnectionWatcher = new RasConnectionWatcher {EnableRaisingEvents = true};
        _rasConnectionWatcher.Connected += ConnectionWatcherOnConnected;
        _rasConnectionWatcher.Disconnected += ConnectionWatcherDisconnected;
    }

    /// <summary>
    /// Only logs the modem name and link speed. If the statistics cannot be read, that is logged
    /// and nothing else changes.
    /// </summary>
    private void ConnectionWatcherOnConnected(object sender, RasConnectionEventArgs e)
    {
        try
        {
            var stat = e.Connection.GetLinkStatistics();
            Logger.Information(@"Соединение установлено через модем {0}, скорость соединения: {1}", e.Connection.Device.Name, stat.LinkSpeed);
        }
        catch (Exception ex)
        {
            Logger.Information(@"Не удалось получить статистику соединения", ex);
        }
    }

    /// <summary>
    /// Work moves to the thread pool so the watcher's event thread is not held during the check.
    /// The modem query is deferred, so the modems matching the dropped device are found after
    /// OnModemDisconnected finishes, and each is then told it was disconnected.
    /// </summary>
    private void ConnectionWatcherDisconnected(object sender, RasConnectionEventArgs e)
    {
        Task.Run(async () =>
        {
            try
            {
                var device = Interfaces.Select(o => o.Interface).OfType<ModemInterface>().Where(o => ModemInterface.IsDeviceEqual(e.Connection.Device, o.Device) );
                await OnModemDisconnected();
                foreach (var modemInterface in device)
                {
                    modemInterface.OnDisconnected();
                    Logger.Information(@"Соединение через модем {0} разорвано", e.Connection.Device.Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Information(@"Не удалось получить статистику соединения", ex);
            }
        });
    }

    public WaitHandle InitializationHandle => _initializedEvent;

    public InitializePriority InitPriority => InitializePriority.LOW;

    /// <summary>
    /// Raises a change only when the value really differs, so repeated failures that keep the first
    /// timestamp stay quiet.
    /// </summary>
    public DateTime? ConnectionLostTime
    {
        get => _connectionLostTime;
        set
        {
            if (_connectionLostTime == value)
            {
                return;
            }
            _connectionLostTime = value;
            NotifyPropertyChanged("ConnectionLostTime");
        }
    }
    /// <summary>
    /// True when the connected, active wrapper is not first in the ranked list. FindIndex gives -1
    /// when none matches, so "nothing connected" and "first connected" both give false.
    /// </summary>
    public bool IsSecondaryInterfaceUsed => _interfaces.FindIndex(o =>o.IsConnected && o.Interface.Status == NetworkStatus.Active) > 0;

    /// <summary>
    /// True when nothing is current, false when the current link is already first. Otherwise it is
    /// false only when every higher-ranked entry is an inactive Ethernet adapter. Example: for
    /// [inactive Ethernet, modem] with the modem current, Take(1) holds only the inactive Ethernet
    /// and the result is false. A higher-ranked modem, or a live Ethernet, makes it true.
    /// </summary>
    private bool CanSwitchToPriorityInterface
    {
        get
        {
            var interfaces = Interfaces.ToList();

            var current = CurrentInterfaceWrapper;

            if (current == null)
            {
                return true;
            }

            var curIndex = interfaces.IndexOf(current);

            if (curIndex == 0)
            {
                return false;
            }

            return !interfaces.Take(curIndex).All(o =>
                o.Interface.Type == NetworkInterfaceType.Ethernet
                && o.Interface.Status != NetworkStatus.Active);
        }
    }

    /// <summary>
    /// The setter raises a change on every assignment, even when the value is the same.
    /// </summary>
    public bool IsConnected
    {
        get => _isConnected;
        set
        {
            _isConnected = value;
            NotifyPropertyChanged("IsConnected");
        }
    }

    public bool IsNetworkConnected => IsConnected;
    public IEnumerable<INetworkInterfaceWrapper> Interfaces => _interfaces;

    protected IDBTrafficManager IdbTrafficManager => _idbTrafficManager
           ?? (_idbTrafficManager = DependencyManager.Resolve<IDBTrafficManager>());

    /// <summary>
    /// Enumerable.Sum has no ulong overload, so the counters are added as decimal and cast back.
    /// </summary>
    public ulong CurrentInterfaceTrafficUsage => (ulong) Interfaces.Sum(o => (decimal) o.TrafficUsage);

    public static SettingsConfig.SettingsManager SettingsManager => _settingsManager
           ?? (_settingsManager = DependencyManager.Resolve<SettingsConfig.SettingsManager>());
    public static NetworkSettings NetworkSettings => SettingsManager.Settings.NetworkSettings;

    /// <summary>
    /// Traffic bucket key: the current UTC time cut to the hour, for example 14:37:12 gives
    /// 14:00:00.
    /// </summary>
    private static DateTime CurrentTrafficPeriod
    {
        get
        {
            var curTime = DateTime.UtcNow;
            return new DateTime(curTime.Year, curTime.Month, curTime.Day, curTime.Hour, 0, 0);
        }
    }

    /// <summary>
    /// Runs only while a secondary link carries traffic. The loop only sleeps: 300000 ms / 200 ms =
    /// 1500 pauses, about five minutes. After that it forces a reconnect from the top of the list.
    /// The finally block restarts the timer whatever happened.
    /// </summary>
    private void PriorityTimerFire(object sender, ElapsedEventArgs e) => Task.Run(async () =>
    {
        _priorityCheckTimer.Stop();

        try
        {
            if (IsSecondaryInterfaceUsed)
            {
                Logger.Debug("Попытка перейти на основное соединение. Активный интерфейс: {0}", CurrentInterface);

                if (CanSwitchToPriorityInterface)
                {
                    var attempt = 0;
                    var pause = TimeSpan.FromMilliseconds(200);
                    var attemptCount =TimeSpan.FromMinutes(5).TotalMilliseconds / pause.TotalMilliseconds;
                    while (attempt < attemptCount)
                    {
                        Thread.Sleep(pause);

                        attempt++;
                    }
                    await CheckAndConnect(CancellationToken.None, true);
                }
                else
                {
                    Logger.Debug("Основное соединение не доступно");
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Warning(exception.Message, exception);
        }
        finally
        {
            // Null-conditional because Uninitialize sets the timer fields to null.
            _priorityCheckTimer?.Start();
        }
    });

    /// <summary>
    /// Stopped first and restarted in finally, so periodic checks never overlap. The next interval
    /// starts counting when this check ends.
    /// </summary>
    private void ConnectionTimerFire(object sender, ElapsedEventArgs e) => Task.Run(async () =>
    {
        _connectionCheckTimer.Stop();

        try
        {
            await CheckAndConnect(CancellationToken.None);
        }
        catch (Exception exception)
        {
            Logger.Warning(exception.Message, exception);
        }
        finally
        {
            _connectionCheckTimer?.Start();
        }

    });

    /// <summary>
    /// The first firing uses the offset set during initialization. The interval then becomes one
    /// hour before the timer restarts.
    /// </summary>
    private void TrafficCounterTimerFire(object sender, ElapsedEventArgs e) => Task.Run(() =>
    {
        _trafficCounterTimer.Stop();
        _trafficCounterTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;

        UpdateTrafficUsage();
        _trafficCounterTimer?.Start();
    });

    /// <summary>
    /// Delta is the current counter minus the last one. If the counter went down, the whole current
    /// value counts as new traffic. Example: previous 5000 and current 7000 send 2000; previous
    /// 5000 and current 1200 send 1200. The mediator call is run synchronously and any error is
    /// only logged.
    /// </summary>
    private void UpdateTrafficUsage()
    {
        try
        {
            var curTraffic = CurrentInterfaceTrafficUsage;
            var delta = _previousTrafficUsage > curTraffic ? curTraffic : curTraffic - _previousTrafficUsage;
            _previousTrafficUsage = curTraffic;

            _mediator.Send(new UpdateTrafficByPeriod(CurrentTrafficPeriod, (long) delta)).RunSync();
        }
        catch(Exception ex)
        {
            Logger.Warning(ex.Message, ex);
        }
    }

    public event EventHandler ConnectionEstablished;
    public event EventHandler ConnectionBroken;
    public event EventHandler DisableReceivePayments;
    public event EventHandler EnableReceivePayments;
    public event EventHandler<NetworkInterfaceEventArgs> ActiveInterfaceChanged;

    /// <summary>
    /// Publishes the interface change on the mediator first, then raises the local event with the
    /// new interface.
    /// </summary>
    protected virtual void OnActiveInterfaceChanged(INetworkInterfaceWrapper newDevice)
    {
        var onEvent = ActiveInterfaceChanged;
        _mediator?.Publish(new ActiveInterfaceChangedEvent(newDevice.Interface)).RunSync();
        if (onEvent != null)
        {
            var newValue = new NetworkInterfaceEventArgs();

            if(newDevice != null)
            {
                newValue.Interface = newDevice.Interface;
            }

            onEvent(this, newValue);
        }
    }

    /// <summary>
    /// Publishes the mediator enable-payments notice on every restored connection, then raises
    /// ConnectionEstablished.
    /// </summary>
    protected virtual void OnConnectionEstablished()
    {
        var onEvent = ConnectionEstablished;
        _mediator.Publish(new EnableReceivePayments(NotificationModuleType.Connection)).RunSync();
        if (onEvent != null)
            onEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises only the local event. Nothing is published on the mediator for a broken link.
    /// </summary>
    public virtual void OnConnectionBroken()
    {
        var onEvent = ConnectionBroken;
        if (onEvent != null)
            onEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Publishes the mediator disable-payments notice, then raises the local event.
    /// </summary>
    protected virtual void OnDisableReceivePayments()
    {
        var onEvent = DisableReceivePayments;
        _mediator.Publish(new DisableReceivePayments(NotificationModuleType.Connection)).RunSync();
        if (onEvent != null)
            onEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises only the local event. The mediator enable notice is sent from
    /// OnConnectionEstablished.
    /// </summary>
    protected virtual void OnEnableReceivePayments()
    {
        var onEvent = EnableReceivePayments;
        if (onEvent != null)
            onEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Each of these state flags is a zero-timeout WaitOne, so reading them never blocks.
    /// </summary>
    public bool IsInitialized => _initializedEvent.WaitOne(0);
    public bool IsInitializing => _initializingEvent.WaitOne(0);
    public bool IsConnectionInProgress => !_connectionCheckAllowEvent.WaitOne(0);
    public bool IsUninitializing => _uninitializingEvent.WaitOne(0);

    /// <summary>
    /// Checked once without the lock and again inside it, so only one caller runs
    /// InitializeInternal. It always returns true, even while another caller is still initializing.
    /// Callers that need the result should wait on InitializationHandle.
    /// </summary>
    public bool Initialize()
    {
        if(IsInitialized || IsInitializing)
            return true;

        lock(_initializeLocker)
        {
            if (!IsInitialized && !IsInitializing)
            {
                _initializingEvent.Set();

                InitializeInternal();
            }
        }

        return true;
    }

    /// <summary>
    /// The order of steps matters. Links are marked lost first, dial-up links are hung up and
    /// routes are captured before anything changes them. Adapters are then listed, modems searched,
    /// and everything ranked and sorted. Exceptions are logged, and the initialized event is still
    /// set so StartInternal cannot wait forever.
    /// </summary>
    private void InitializeInternal()
    {
        Logger.Information(@"Инициализация модуля...");
        ConnectionLostTime = DateTime.Now;

        OnConnectionBroken();
        try
        {
            if (IsUACEnabled)
            {
                Logger.Warning("Пріоритизація інтерфейсів вимкнена, так як UAC активовано. Щоб його вимкнути, необхідно в панелі керування вибрати пункт 'Облікові записи користувачів' і в параметрах контролю облікових записів вибрати 'Не повідомляти'.Після цього потрібно перезавантажити комп'ютер.");
            }

            HungUpMobileConnections();
            ReadInitialRoutes();

            var list = NetworkInterface.GetAllNetworkInterfaces();

            var lanInterfaces = list.Where(o =>
                o.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                o.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                o.NetworkInterfaceType == NetworkInterfaceType.Wireless80211).ToArray();

            foreach (var networkInterfaceInfo in lanInterfaces)
            {
                var lanInterface = new LanInterface(networkInterfaceInfo);
                lanInterface.SetDataProvider(this);
                _interfaces.Add(new NetworkInterfaceWrapper(lanInterface));
                Logger.Information(@"Добавлен сетевой интерфейс " + lanInterface.Name);
            }

            SearchForModems();
            UpdatePriorities();
            Reorder();

            // Baseline is the live counter minus what is already stored for this hour. Example:
            // counter 9000 with 3000 stored gives 6000, and the UpdateTrafficUsage right after it
            // then sends 9000 − 6000 = 3000.
            _previousTrafficUsage = Math.Max(CurrentInterfaceTrafficUsage - (ulong)IdbTrafficManager.GetTrafficByPeriod(CurrentTrafficPeriod), 0);
            UpdateTrafficUsage();
            // First traffic report comes at minute 59 of the current hour. At 10:20 the delay is
            // 39 minutes. At minute 59 a full hour is used instead of zero.
            var curTime = DateTime.Now.TimeOfDay;
            var updateTime = TimeSpan.FromMinutes(59 - curTime.Minutes).TotalMilliseconds;
            if (curTime.Minutes >= 59)
                updateTime = TimeSpan.FromHours(1).TotalMilliseconds;
            _trafficCounterTimer.Interval = updateTime;

            Logger.Information(@"Инициализация модуля выполнена");
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
        finally
        {
            _initializedEvent.Set();
        }

        _initializingEvent.Reset();
    }

    private void SearchForModemsAsync() => Task.Run(SearchForModems);

    /// <summary>
    /// Enumeration is tried up to 20 times, one second apart. A try fails when it throws, or when
    /// it finds no modem while there is neither an active Ethernet adapter nor a known modem to
    /// fall back on. Devices already in the list are skipped. Priorities and order are recomputed
    /// only when a new modem was found.
    /// </summary>
    private void SearchForModems()
    {
        if (!Monitor.TryEnter(_modemSearchLocker))
        {
            return;
        }
        try
        {
            ReadOnlyCollection<RasDevice> modems = null;
            var tryCounter = 0;
            do
            {
                try
                {
                    modems = RasDevice.GetDevices();
                    // With an active Ethernet adapter or a known modem, the first list is accepted
                    // even if it holds no modem.
                    if (modems.All(o => o.DeviceType != RasDeviceType.Modem) && !HasActiveEthernet && !HasModems)
                    {
                        throw new RasException("No devices found");
                    }

                    break;
                }
                catch (RasException)
                {
                    tryCounter++;
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            } while (tryCounter < 20);

            // Still null only when every call to GetDevices threw.
            if (modems != null)
            {
                var modemDevices =
                    modems.Where(o => o.DeviceType == RasDeviceType.Modem && !ContainsDevice(o))
                    .ToArray();

                // Each modem is fully initialized before its wrapper is added to the shared list.
                foreach (var device in modemDevices)
                {
                    var modem = new ModemInterface(device, SettingsManager);
                    modem.SetDataProvider(this);
                    modem.InitializeAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                    _interfaces.Add(new NetworkInterfaceWrapper(modem));
                    Logger.Information(@"Добавлен модем " + modem.FullName);
                }

                if (modemDevices.Any())
                {
                    UpdatePriorities();
                    Reorder();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, ex);
        }
        finally
        {
            Monitor.Exit(_modemSearchLocker);
        }
    }

    /// <summary>
    /// A device counts as known when a modem interface has the same RAS device type and name.
    /// </summary>
    private bool ContainsDevice(RasDevice device)
    {
        return Interfaces.Where(o => o.Interface.Type == NetworkInterfaceType.GenericModem).Select(o => o.Interface).OfType<ModemInterface>().Any(o => o.Device.DeviceType == device.DeviceType && o.Device.Name == device.Name);
    }

    /// <summary>
    /// Does nothing while a check is running. Resetting IsConnected makes UpdateState see the first
    /// successful check as a transition and raise ConnectionEstablished.
    /// </summary>
    public async Task Start()
    {
        if(IsConnectionInProgress)
            return;

        IsConnected = false;
        await StartInternal(CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Blocks with no timeout until initialization has finished. It then starts the connection and
    /// traffic timers and forces a connect from the top-ranked interface.
    /// </summary>
    private async Task StartInternal(CancellationToken token)
    {
        _initializedEvent.WaitOne();
        try
        {
            Logger.Debug(@"Запуск сетевых подключений");
            _rasConnectionWatcher.EnableRaisingEvents = true;
            _trafficCounterTimer.Start();
            _connectionCheckTimer.Start();
            await CheckAndConnect(token, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// The flag is set first so new checks bail out. A running check gets up to five minutes to
    /// end. Timers are stopped, detached and nulled, and the handlers use ?. for that reason. The
    /// last hour of traffic is recorded, interfaces are disposed and routes restored. The finally
    /// block runs even on the early return.
    /// </summary>
    public void Uninitialize()
    {
        Logger.Information(@"Деинициализация модуля...");
        _uninitializingEvent.Set();
        _rasConnectionWatcher.EnableRaisingEvents = false;
        _connectionCheckAllowEvent.WaitOne(TimeSpan.FromMinutes(5));
        try
        {
            if (!IsInitialized)
                return;

            _connectionCheckTimer.Stop();
            _priorityCheckTimer.Stop();
            _trafficCounterTimer.Stop();
            _connectionCheckTimer.Elapsed -= ConnectionTimerFire;
            _priorityCheckTimer.Elapsed -= PriorityTimerFire;
            _trafficCounterTimer.Elapsed -= TrafficCounterTimerFire;

            _connectionCheckTimer = null;
            _priorityCheckTimer = null;
            _trafficCounterTimer = null;

            UpdateTrafficUsage();

            foreach (var networkInterfaceWrapper in Interfaces)
            {
                networkInterfaceWrapper.Interface.Dispose();
            }
            RestoreInitialRoutes();
            Thread.Sleep(TimeSpan.FromSeconds(1));
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
        finally
        {
            _initializedEvent.Reset();
            Logger.Information(@"Деинициализация модуля выполнена");
            _uninitializingEvent.Reset();
        }
    }

    /// <summary>
    /// Configured priorities are matched by interface name. Each entry left at 0 is numbered after
    /// the current maximum. Example: with a maximum of 2, two new entries become 3 and 4, ordered
    /// by status and then by type. The type order flips with UseModem. Settings are saved only when
    /// something was numbered.
    /// </summary>
    private void UpdatePriorities()
    {
        var prioritiesConfigured = NetworkSettings.InterfaceSettings;
        var interfaces = Interfaces.ToArray();
        foreach (var networkInterfaceWrapper in interfaces)
        {
            var setting = prioritiesConfigured.FirstOrDefault(o => o.Name == networkInterfaceWrapper.Interface.Name);
            if (setting != null)
            {
                networkInterfaceWrapper.Priority = setting.Priority;
            }
        }

        var curPriority = _interfaces.Any() ? _interfaces.Max(o => o.Priority) : 0;

        INetworkInterfaceWrapper[] includedWrappers = NetworkSettings.UseModem
             ? interfaces.Where(o => o.Priority == 0).OrderByDescending(o => o.Interface.Status).ThenByDescending(o => o.Interface.Type).ToArray()
             : interfaces.Where(o => o.Priority == 0).OrderByDescending(o => o.Interface.Status).ThenBy(o => o.Interface.Type).ToArray();

        foreach (var networkInterfaceWrapper in includedWrappers)
        {
            networkInterfaceWrapper.Priority = ++curPriority;
        }

        if (includedWrappers.Any())
        {
            // Saves priorities for every interface, not only the new ones.
            SettingsManager.Settings.NetworkSettings.InterfaceSettings = CurrentSettings;
            SettingsManager.Save();
        }
    }

    public bool HasModems => Interfaces.Any(o => o.Interface.Type == NetworkInterfaceType.GenericModem);
    public bool HasActiveEthernet => Interfaces.Any(o => o.Interface.Type == NetworkInterfaceType.Ethernet && o.Interface.Status == NetworkStatus.Active);

    /// <summary>
    /// Name and priority snapshot of every wrapper, in list order, in the shape saved to settings.
    /// </summary>
    public NetworkInterfaceSetting[] CurrentSettings
    {
        get
        {
            return _interfaces.Select(o => new NetworkInterfaceSetting
            {
                Name = o.Interface.Name,
                Priority = o.Priority
            }).ToArray();
        }
    }

    /// <summary>
    /// Sorts in place using the wrappers' own comparison and tells listeners the collection
    /// changed.
    /// </summary>
    public void Reorder()
    {
        _interfaces.Sort();
        NotifyPropertyChanged("Interfaces");
    }

    /// <summary>
    /// Default routes captured at startup, or loaded from the saved file. RestoreInitialRoutes
    /// writes them back at shutdown.
    /// </summary>
    public WindowsRoute[] InitialRoutes { get; private set; }

    /// <summary>
    /// Skipped when UAC is on. Runs route print up to three times, after 5 s and then 10 s, until
    /// the first parsed route names an interface. Any routes found overwrite the saved file.
    /// Otherwise the file's routes are used, or an empty array.
    /// </summary>
    private void ReadInitialRoutes()
    {
        if (IsUACEnabled)
            return;

        try
        {
            Logger.Debug(@"Чтение начальных маршрутов");

            // The retry policy returns after its last attempt whatever the result, and the last
            // parse stays in InitialRoutes.
            Policy
               .HandleResult<bool>(empty => empty == false)
               .WaitAndRetry(new[] { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10) },
                (empty, timespan) =>
                {
                    if (!empty.Result) Logger.Information("Route.Interface: пусто. Следующая попытка через {0} секунд.", timespan.TotalSeconds);
                }).Execute(() =>
                {
                    var routeData = GetProcessOutput("route", "print 0.0.0.0");

                    InitialRoutes = ParseRoutes(routeData);

                    if (InitialRoutes.Any() && !string.IsNullOrEmpty(InitialRoutes.FirstOrDefault().Interface))
                    {
                        return true;
                    }

                    return false;
                });

            // Routes count as found here even if every attempt failed the interface test, and they
            // still replace the saved file.
            if (InitialRoutes.Any())
            {
                SavedRoutes = InitialRoutes;
            }
            else
            {
                InitialRoutes = SavedRoutes ?? new WindowsRoute[] {};
            }
            Logger.Debug(@"Начальные маршруты успешно загружены ({0} записей)", InitialRoutes.Length);

            foreach (WindowsRoute route in InitialRoutes)
            {
                Logger.Debug(route.Gateway+" "+ route.Destination);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    private void RestoreInitialRoutes()
    {
        if (!_isRoutesWritten || IsUACEnabled || !InitialRoutes.Any())
            return;

        try
        {

            Logger.Debug(@"Восстановление начальных маршрутов");

           

            RunProcessElevated("route", "delete 0.0.0.0");

            foreach (WindowsRoute route in InitialRoutes)
            {
                var s = new StringBuilder();
                if (route.IsPersistent) s.Append("-p ");
                s.AppendFormat("add {0} ", route.Destination);
                s.AppendFormat(
                    "mask {0} {1} ",
                    route.Mask,
                    route.IsOnLinkGateway ? route.Interface : route.Gateway);
                if (!route.IsAutoMetric) s.AppendFormat("metric {0}", route.Metric);

                Logger.Debug("Записан маршрут " + s);
                RunProcessElevated("route", s.ToString());
            }

            Logger.Debug(@"Начальные маршруты восстановлены");
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Two patterns cover two layouts of route print output. The first takes rows of destination,
    /// mask, a gateway address or word, interface and metric. The second takes rows after a
    /// carriage return with three addresses and then a number or words. Rows that
    /// WindowsRoute.Parse rejects as null are dropped, and Union removes duplicates by
    /// WindowsRoute's equality.
    /// </summary>
    private WindowsRoute[] ParseRoutes(string data)
    {

        var regNT6 = new Regex(@"(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+((\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})|\S+)\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,4})");
        var routes = regNT6.Matches(data).OfType<Match>().Select(WindowsRoute.Parse);

        var regNT5 = new Regex(@"\r\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d+|[A-zА-я ]+)\s+");
        var routes2 = regNT5.Matches(data).OfType<Match>().Select(WindowsRoute.Parse);

        return routes.Union(routes2).Where(o => o != null).ToArray();
    }

    /// <summary>
    /// Skipped when UAC is on. The written flag is set before any change so shutdown will restore.
    /// All default routes are deleted. If the interface has no DNS list, the method stops there and
    /// adds no host routes. Otherwise it adds the fixed host routes with metric 1 through the
    /// interface's gateway, then one host route per DNS server.
    /// </summary>
    private void WriteRouteData(INetworkInterfaceWrapper interfaceWrapper)
    {
        if (IsUACEnabled)
            return;

        _isRoutesWritten = true;

        var networkInterface = interfaceWrapper.Interface;
        var gateway = networkInterface.Gateway;

        Logger.Debug(@"Очистка существующих маршрутов");
         
        RunProcessElevated("route", "delete 0.0.0.0");

        Logger.Debug(@"Запись маршрута по умолчанию. Gateway = {0}", gateway);

        if (networkInterface.DnsAdresses == null)
            return;

        var dnsAdressesList = networkInterface.DnsAdresses.Select(x => x.ToString()).ToList();
        Logger.Debug(@"DnsAdresses = {0}", string.Join(", ", dnsAdressesList?.ToArray()));

        Logger.Debug(@"route  add 203.0.113.14 mask 255.255.255.255 {0} metric 1", gateway);
        RunProcessElevated("route", @" add 203.0.113.14 mask 255.255.255.255 " + gateway + " metric 1");

        Logger.Debug(@"route  add 10.172.100.21 mask 255.255.255.255 {0} metric 1", gateway);
        RunProcessElevated("route", @" add 10.172.100.21 mask 255.255.255.255 " + gateway + " metric 1");

        Logger.Debug(@"route  add 10.172.3.246 mask 255.255.255.255 {0} metric 1", gateway);
        RunProcessElevated("route", @" add 10.172.3.246 mask 255.255.255.255 " + gateway + " metric 1");

        Logger.Debug(@"route add 203.0.113.10 mask 255.255.255.255 {0} metric 1", gateway);
        RunProcessElevated("route", @" add 203.0.113.10 mask 255.255.255.255 " + gateway + " metric 1");

        Logger.Debug(@"route add 203.0.113.38 mask 255.255.255.255 {0} metric 1", gateway);
        RunProcessElevated("route", @" add 203.0.113.38 mask 255.255.255.255 " + gateway + " metric 1");
         
        // DNS host routes are added without a metric argument.
        dnsAdressesList.ForEach(r =>
        {
            RunProcessElevated("route", @"add " + r + " mask 255.255.255.255 " + gateway);
        });
    }

    private string SavedRoutesPath => SettingsConfig.SettingsManager.SettingsPath + SavedRouteFileName;

    /// <summary>
    /// Null when the file is missing or cannot be read or parsed, with the error logged. The setter
    /// overwrites the whole file, and write errors are only logged.
    /// </summary>
    private WindowsRoute[] SavedRoutes
    {
        get
        {
            try
            {
                if (!File.Exists(SavedRoutesPath))
                    return null;

                using (var sr = new StreamReader(SavedRoutesPath))
                {
                    var value = sr.ReadToEnd();
                    return JsonConvert.DeserializeObject<WindowsRoute[]>(value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return null;
            }
        }
        set
        {
            try
            {
                using (var sw = new StreamWriter(SavedRoutesPath))
                {
                    var json = JsonConvert.SerializeObject(value);
                    sw.Write(json);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// The wrapper marked connected, or else the one with the lowest priority number. It is null
    /// only when the list is empty.
    /// </summary>
    public INetworkInterfaceWrapper CurrentInterfaceWrapper
    {
        get
        {
            return Interfaces.FirstOrDefault(o => o.IsConnected) ?? Interfaces.OrderBy(o => o.Priority).FirstOrDefault();
        }
    }

    public INetworkDevice CurrentInterface => CurrentInterfaceWrapper?.Interface;
    /// <summary>
    /// Read once and cached. Before Windows major version 6 it is false, and EnableLUA set to 0
    /// also gives false. Otherwise it is true when PromptOnSecureDesktop or
    /// ConsentPromptBehaviorAdmin is above 0. Example: EnableLUA 1 with both others at 0 gives
    /// false, and a missing key gives false.
    /// </summary>
    public bool IsUACEnabled
    {
        get
        {
            if (_isUacEnabled == null)
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    _isUacEnabled = false;
                }
                else
                {
                    using (var systemKey =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                    {
                        if (systemKey != null)
                        {
                            var enableGlobalKey = systemKey.GetValue("EnableLUA");
                            int enableGlobalValue;
                            if (enableGlobalKey != null && int.TryParse(enableGlobalKey.ToString(), out enableGlobalValue) && enableGlobalValue == 0)
                            {
                                _isUacEnabled = false;
                            }
                            else
                            {
                                var promptOnSecureDesktopKey = systemKey.GetValue("PromptOnSecureDesktop");
                                var consentPromptBehaviorAdminKey = systemKey.GetValue("ConsentPromptBehaviorAdmin");
                                int promptOnSecureDesktopValue;
                                var uac1 = promptOnSecureDesktopKey != null && int.TryParse(promptOnSecureDesktopKey.ToString(), out promptOnSecureDesktopValue) && promptOnSecureDesktopValue > 0;
                                int consentPromptBehaviorAdminValue;
                                var uac2 = consentPromptBehaviorAdminKey != null && int.TryParse(consentPromptBehaviorAdminKey.ToString(), out consentPromptBehaviorAdminValue) && consentPromptBehaviorAdminValue > 0;
                                _isUacEnabled = uac1 || uac2;
                            }
                        }
                        else
                        {
                            _isUacEnabled = false;
                        }
                    }
                }
            }

            return _isUacEnabled.GetValueOrDefault();
        }
    }
    public bool IsConfiguredManually => NetworkSettings.ModemSettings.IsConfiguredManually;
    /// <summary>
    /// Opens a new phone book object on the user's phone book path on every access.
    /// </summary>
    public RasPhoneBook PhoneBook
    {
        get
        {
            string path = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
            var rasPhoneBook = new RasPhoneBook();
            rasPhoneBook.Open(path);
            return rasPhoneBook;
        }
    }

    /// <summary>
    /// Looks first for an entry matching MCC and MNC, then for one named like the configured modem
    /// brand. It returns null when none matches or no settings are loaded. The static field is
    /// already filled, because the timer field initializers reach SettingsManager during
    /// construction.
    /// </summary>
    public GprsSetting GetGPRSSettings(string mcc, string mnc)
    {
        var gprsSettings = _settingsManager.GprsSettings.Settings;
        return gprsSettings?.FirstOrDefault(o => o.MCC == mcc && o.MNC == mnc) ?? gprsSettings?.FirstOrDefault(o => o.Name == _settingsManager.Settings.NetworkSettings.ModemSettings.Brand);
    }

    /// <summary>
    /// A non-forced check: it reconnects only under the rules in CheckAndConnect.
    /// </summary>
    public async Task OnModemDisconnected(CancellationToken token = default)
    {
        await CheckAndConnect(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Disconnects every other connected wrapper, then marks the given one connected. It raises the
    /// change event only if the wrapper was not already connected. With null it only clears
    /// IsConnected flags and calls no disconnect. CurrentInterface is always notified, even after
    /// an error.
    /// </summary>
    private async Task SetActiveInterface(INetworkInterfaceWrapper activeInterface, CancellationToken token)
    {
        try
        {

            if (activeInterface != null)
            {
                foreach (var networkInterfaceWrapper in Interfaces.Where(o => o.IsConnected && o != activeInterface))
                {
                    await networkInterfaceWrapper.DisconnectAsync(token);
                }

                if (!activeInterface.IsConnected)
                {
                    activeInterface.IsConnected = true;
                    Logger.Information("Активний інтерфейс: {0}", activeInterface);
                    OnActiveInterfaceChanged(activeInterface);
                }
            }
            else
            {
                foreach (var networkInterfaceWrapper in Interfaces.Where(o => o.IsConnected))
                {
                    networkInterfaceWrapper.IsConnected = false;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        NotifyPropertyChanged("CurrentInterface");
    }

    /// <summary>
    /// Finds the wrapper by unicast IP text. With no match, null is passed on and all connected
    /// flags are cleared.
    /// </summary>
    private async Task SetActiveInterface(string address, CancellationToken token)
    {
        try
        {
            var interfaceWrapper = Interfaces.FirstOrDefault(o => o.Interface.UnicastIP.ToString() == address);

            await SetActiveInterface(interfaceWrapper, token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    private Task<bool> PingAsync(CancellationToken token)
    {
        return _pingService.PingAsync(token);
    }

    /// <summary>
    /// Records the first moment of loss and clears it on success. Events fire on transitions
    /// against the previous IsConnected, which is set in finally so the next call compares with
    /// this one. Payments turn on at the first success. They turn off once the outage passes
    /// ConnectionTimeout. Example: with 10 minutes and loss at 12:00, a check at 12:07 keeps
    /// payments on and one at 12:11 turns them off.
    /// </summary>
    private void UpdateState(bool hasConnection)
    {
        try
        {
            if (!hasConnection)
            {
                if (!ConnectionLostTime.HasValue)
                    ConnectionLostTime = DateTime.Now;
            }
            else
            {
                ConnectionLostTime = null;
            }

            if (!IsNetworkConnected & hasConnection)
            {
                Logger.Information(@"Соединение установлено через интерфейс {0}", CurrentInterface);
                OnConnectionEstablished();
            }

            if (IsNetworkConnected && !hasConnection)
            {
                Logger.Warning(@"Сетевое соединение отсутствует");
                OnConnectionBroken();
            }

            if (!ReceivePaymentsEnabled & hasConnection)
            {
                ReceivePaymentsEnabled = true;
                OnEnableReceivePayments();
            }

            if (ReceivePaymentsEnabled && !hasConnection)
            {
                if (ConnectionLostTime.GetValueOrDefault().AddMinutes(NetworkSettings.ConnectionTimeout.TotalMinutes) < DateTime.Now)
                {
                    // Polls every 200 ms until no payment is in progress, while the caller still
                    // holds the connection semaphore.
                    while (global::Utilities.PaymentProcessing.IsBusy)
                        Thread.Sleep(200);
                    ReceivePaymentsEnabled = false;
                    OnDisableReceivePayments();
                }
            }

            // The priority timer runs only while a secondary link is in use.
            if (IsSecondaryInterfaceUsed)
            {
                if (!_priorityCheckTimer.Enabled)
                    _priorityCheckTimer.Start();
            }
            else
            {
                if (_priorityCheckTimer.Enabled)
                    _priorityCheckTimer.Stop();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
        finally
        {
            IsConnected = hasConnection;
        }
    }

    /// <summary>
    /// Runs the command through the shell, with the runas verb on Windows major version 6 and
    /// later. It waits for the command to exit, so the next call starts after it.
    /// Failures are logged, not thrown.
    /// </summary>
    private void RunProcessElevated(string process, string arguments)
    {
        try
        {
            using (var proc = new Process
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    FileName = process,
                    Arguments = arguments,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
            })
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    proc.StartInfo.Verb = "runas";
                }
                proc.Start();
                proc.WaitForExit();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// ReadToEnd blocks until the process closes its output, so the full text comes back despite
    /// the 100 ms wait. Unlike RunProcessElevated, exceptions reach the caller.
    /// </summary>
    private string GetProcessOutput(string process, string arguments)
    {
        using (var proc = new Process
        {
            StartInfo =
                {
                    UseShellExecute = false,
                    FileName = process,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.GetEncoding(866),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
        })
        {
            proc.Start();
            proc.WaitForExit(100);
            return proc.StandardOutput.ReadToEnd();
        }
    }

    /// <summary>
    /// Hangs up every active RAS connection. A failure on one is logged and the loop goes on to the
    /// next.
    /// </summary>
    public void HungUpMobileConnections()
    {
        var activeConnections = RasConnection.GetActiveConnections();
        if (activeConnections == null || !activeConnections.Any())
            return;

        foreach (var connection in activeConnections)
        {
            try
            {
                connection.HangUp(true);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось закрыть соединение {connection}", ex);
            }
        }
    }

    /// <summary>
    /// Reports route updating, firewall state and the framework version to the kiosk configuration
    /// store.
    /// </summary>
    public void UpdateDbConnectionSettings()
    {
        UpdateConfig(KioskConfigParameters.ENABLE_ROUTE_UPDATING, NetworkSettings.EnableRouteUpdating.ToString());
        UpdateConfig(KioskConfigParameters.FIREWALL_ENABLE, IsFirewallEnabled().ToString());
        UpdateConfig(KioskConfigParameters.FRAMEWORK_VERSION, GetNetFramework());
    }

    /// <summary>
    /// Writes only on change. A null or empty current value is skipped, so an unknown firewall
    /// state, which turns into an empty string, or a missing framework version is never stored.
    /// </summary>
    private void UpdateConfig(KioskConfigParameters param, string currentValue)
    {
        var value = DbSettingsConfig.GetConfigValue(param);
        if (string.IsNullOrEmpty(currentValue) || currentValue == value)
            return;
        Logger.Information($@"Изменен параметр {param} с {value} на {currentValue}");
        DbSettingsConfig.AddToKioskConfigSettings(param, currentValue);
    }

    /// <summary>
    /// Only entry point that connects. A non-forced call first pings. A forced call skips the ping
    /// and always walks the ranked list. Whatever happens, the finally block updates state, reopens
    /// the in-progress event and starts a background modem search.
    /// </summary>
    private async Task CheckAndConnect(CancellationToken token, bool forcePrimaryInterface = false)
    {
        // Returns at once rather than queueing while another check runs. After the semaphore is
        // taken, shutdown is checked again because it may have started during the wait.
        if(IsConnectionInProgress || IsUninitializing)
            return;

        await _connectionLocker.WaitAsync(token);
        try
        {
            if (IsUninitializing)
            {
                return;
            }
            _connectionCheckAllowEvent.Reset();
            var hasConnection = false;
            if (forcePrimaryInterface)
            {
                Logger.Debug(@"Реинициализация сетевых подключений...");
            }
            
            try
            {
                if (!forcePrimaryInterface)
                    hasConnection = await CheckConnectionExists(token, true).ConfigureAwait(false);
                if(!hasConnection)
                    Logger.Debug(@"Отсутствие соединения");


                // When already connected and a default route exists, routes are rewritten for the
                // current interface.
                if (NetworkSettings.EnableRouteUpdating & hasConnection && HasInitialRoute)
                {
                    WriteRouteData(CurrentInterfaceWrapper);
                }

                var hasInterfaceEnabled = hasConnection ||
                                          _interfaces.Any(o =>
                                              o.Interface.Status == NetworkStatus.Active);

                // Reconnects only when there is no connection and the last check also failed, the
                // call is forced or no interface is active. Example: the first failed ping while
                // an adapter still reports active only sets the failed flag, and the next timer
                // tick reconnects.
                if (!hasConnection && (_previousConnectFailed || forcePrimaryInterface || !hasInterfaceEnabled))
                {
                    Logger.Debug(@"Соединение с сетью...");

                    // Awaited, so the loop starts after this disconnect; its errors are logged.
                    var currentInterface = CurrentInterface;
                    if (currentInterface != null)
                    {
                        try
                        {
                            await currentInterface.DisconnectAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "{Message}", ex.Message);
                        }
                    }

                    var networkInterfaceWrappers = Interfaces.ToArray();
                    // With route updating on and either an active Ethernet adapter or more than
                    // one present, connected modem, each candidate that fails is disconnected
                    // before the next is tried.
                    var needDisconnect = NetworkSettings.EnableRouteUpdating
                        && (networkInterfaceWrappers.Any(o
                               => o.Interface.Type == NetworkInterfaceType.Ethernet
                               && o.Interface.Status == NetworkStatus.Active)
                               || networkInterfaceWrappers.Count(o
                               => o.Interface.Type == NetworkInterfaceType.GenericModem
                               && o.Interface.Status != NetworkStatus.Disconnected
                               && o.Interface.DeviceIsPresent) > 1);
                    // Candidates are tried in list order. A successful connect gets routes written
                    // and then a ping, and the first one that pings becomes the active interface.
                    foreach (var networkInterfaceWrapper in networkInterfaceWrappers)
                    {
                        if (await networkInterfaceWrapper.ConnectAsync(token).ConfigureAwait(false))
                        {
                            if (NetworkSettings.EnableRouteUpdating)
                            {
                                WriteRouteData(networkInterfaceWrapper);
                            }
                            Logger.Debug(@"Проверка наличия соединения...");
                            hasConnection = await CheckConnectionExists(token).ConfigureAwait(false);
                            Logger.Debug(hasConnection ? @"Соединение с сервером успешно" : @"Не удалось соедениться с сервером");
                        }
                        if (hasConnection)
                        {
                            await SetActiveInterface(networkInterfaceWrapper, token).ConfigureAwait(false);
                            break;
                        }

                        if (needDisconnect)
                        {
                            await networkInterfaceWrapper.DisconnectAsync(token).ConfigureAwait(false);
                        }
                    }
                }

                _previousConnectFailed = !hasConnection;
            }
            catch (Exception ex)
            {
                Logger.Error($@"Ошибка при проверке наличия соединения. {ex.Message}", ex);
                _previousConnectFailed = true;
            }
            finally
            {
                UpdateState(hasConnection);
                _connectionCheckAllowEvent.Set();
                SearchForModemsAsync();
            }
        }
        finally
        {
            _connectionLocker.Release();
        }
    }

    /// <summary>
    /// Runs route print on every read. It is true when any parsed destination contains 0.0.0.0.
    /// </summary>
    private bool HasInitialRoute
    {
        get
        {
            var routeData = GetProcessOutput("route", "print 0.0.0.0");

            var routes = ParseRoutes(routeData);
            var defaultRoute = routes?.FirstOrDefault(r => r.Destination.Contains("0.0.0.0"));
            return defaultRoute != null;
        }
    }

    /// <summary>
    /// Pings up to twice, one second apart. On success it learns the local address from a
    /// one-second TCP connect to the API host. When asked, it marks the interface with that address
    /// as active. If no address comes back, the success result stands but no interface is chosen.
    /// </summary>
    public async Task<bool> CheckConnectionExists(CancellationToken token, bool setActiveInterface = false)
    {
        var success = false;
        string address = null;
        for (var i = 0; i < 2; i++)
        {
            success = await PingAsync(token);
            if (success)
                break;

            await Task.Delay(1000);
        }
        
        if (success)
            address = CurrentIpAddress;

        if (success & setActiveInterface & !string.IsNullOrEmpty(address))
        {
            await SetActiveInterface(address, token);
        }

        return success;
    }

    /// <summary>
    /// Resolves the host from KioskApiURL and opens an IPv4 TCP connect to its addresses on the
    /// URL's port. The local endpoint shows which address the system used. A timeout or any other
    /// error returns false with a null address.
    /// </summary>
    private static bool ConnectionExistsInternal(out string address, int socketTimeout = 10000)
    {
        try
        {
            var networkSettings = NetworkSettings;
            var uri = new Uri(networkSettings.KioskApiURL);
            var host = Dns.GetHostEntry(uri.Host);
            var endAddress = host.AddressList;

            using (var socket =
                   new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                var result = socket.BeginConnect(endAddress, uri.Port, null, null);
                var success = result.AsyncWaitHandle.WaitOne(socketTimeout, true);
                if (success)
                {
                    address = ((IPEndPoint) socket.LocalEndPoint).Address.ToString();
                }
                else
                    throw new TimeoutException();
            }

            return true;
        }
        catch (Exception)
        {
            address = null;
            return false;
        }
    }

    private string CurrentIpAddress
    {
        get
        {
            ConnectionExistsInternal(out var address, 1000);
            return address;
        }
    }

    /// <summary>
    /// Starts false, so the first successful check raises the enable-payments event.
    /// </summary>
    public bool ReceivePaymentsEnabled { get; private set; }

    public IEnumerable<INetworkDevice> Devices => Interfaces.Select(x => x.Interface);
    public IEnumerable<IModemNetworkDevice> Modems => Interfaces.Select(x => x.Interface).OfType<IModemNetworkDevice>();

    /// <summary>
    /// Reads EnableFirewall under the standard profile. A missing key or value gives false. If
    /// reading or casting throws, it falls back to the COM firewall manager.
    /// </summary>
    public static bool? IsFirewallEnabled()
    {
        try
        {
            using (RegistryKey classesKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\StandardProfile"))
            {
                var firewallEnabled = classesKey?.GetValue("EnableFirewall");
                return (int?)firewallEnabled == 1;
            }
        }
        catch
        {
            return GetFirewallStatusWinApi();
        }
    }

    /// <summary>
    /// Asks the COM firewall manager for the current profile. It returns null on any failure,
    /// including a missing ProgID.
    /// </summary>
    private static bool? GetFirewallStatusWinApi()
    {
        try
        {
            Type firewallManagerOrogId = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            object firewallManagerInstance = Activator.CreateInstance(firewallManagerOrogId);
            INetFwMgr fwMgr = (INetFwMgr)firewallManagerInstance;

            return fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Takes the subkeys under NDP, drops their first character and keeps those that parse as
    /// numbers. Example: v2.0.50727 fails to parse, while v3.5 and v4.0 give 3.5 and 4, so the
    /// result is ".NET Framework 4". It returns null on any failure, including a missing key or no
    /// parsable names.
    /// </summary>
    private static string GetNetFramework()
    {
        try
        {
            var regKeyRoot = Registry.LocalMachine;
            using var regKey = regKeyRoot.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");

            var subKeyNames = regKey.GetSubKeyNames();
            var list = new List<double>();

            foreach (var t in subKeyNames)
            {
                if (double.TryParse(t.Remove(0, 1), NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                {
                    list.Add(Convert.ToDouble(t.Remove(0, 1), CultureInfo.InvariantCulture));
                }
            }

            var version = list.OrderByDescending(v => v).First();
            return $".NET Framework {version}";
        }
        catch
        {
            return null;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void NotifyPropertyChanged(string propertyName)
    {
        var onDraw = PropertyChanged;
        if (onDraw != null)
        {
            onDraw(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public event EventHandler<DeviceEventArgs> DeviceAdded;

    public event EventHandler<DeviceEventArgs> DeviceRemoved;
    public Task ConnectAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls InitializeInternal directly, without Initialize's lock or initializing flag, then
    /// returns the task from Start.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        InitializeInternal();
        return Start();
    }

    /// <summary>
    /// Runs Uninitialize synchronously. It can block for up to five minutes while a running check
    /// ends.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        Uninitialize();
        return Task.CompletedTask;
    }
}
