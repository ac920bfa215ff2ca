/*
 * Tracks the network devices that NetworkManager exposes over the system D-Bus and turns its state
 * into kiosk status, events, payment toggles and hourly traffic records. StartAsync turns wireless
 * on and NetworkManager's connectivity check off. It then subscribes to device added and removed
 * signals, which are handled one at a time under a semaphore, and registers the devices already
 * present. Next it builds one shared status stream that feeds Status, the connection events,
 * payment enable and disable messages, and the active-interface notice. A one-shot timer aligned
 * near the clock hour records traffic deltas through the mediator. StopAsync runs once, ends every
 * pipeline through a shared subject, stops the timer and disposes the devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Modules.Connection.Modules.Windows;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.DB;
using Interfaces.DB;
using Galdelin.Kiosk.Integration.Api;
using Tmds.DBus;
using Serilog;
using Galdelin.Kiosk.Utilities.Common.DI;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.Utility;
using Interfaces.Network;
using Interfaces.Network.Enums;
using Galdelin.Kiosk.Interfaces.Network.Event;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Unit = System.Reactive.Unit;
using SettingsConfig;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.Connection.Modules;

/// <summary>
/// Runs as a hosted service, so the host calls StartAsync before the members are meaningful and
/// StopAsync at shutdown. _devices and _interfaces change only while _deviceLock is held, but the
/// public properties read them without it.
/// </summary>
public class LinuxNetworkDeviceManager : INetworkDeviceManager, IHostedService, INotifyPropertyChanged
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly IMediator _mediator;
    private readonly ILogger _logger;
    private readonly SettingsManager _settingsManager;
    private readonly IPingService _pingService;
    /// <summary>
    /// Signalled once in StopLinuxAsync; every pipeline that uses TakeUntil on it completes at that
    /// moment.
    /// </summary>
    private readonly Subject<Unit> _disposed = new();
    /// <summary>
    /// Summed byte counter seen at the last traffic update; each update records only the growth
    /// beyond this baseline.
    /// </summary>
    private ulong _previousTrafficUsage = 0;
    /// <summary>
    /// 0 until the first stop; Interlocked.Exchange sets it to 1 so later stops return at once,
    /// which matters because _disposed is disposed on the first stop.
    /// </summary>
    private int _stopped = 0;
    /// <summary>
    /// Used when the settings give no ConnectionTimeout; it is how long a non-established status
    /// must last before payments are disabled.
    /// </summary>
    private static readonly TimeSpan DefaultConnectionTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// UTC time truncated to the hour, used as the storage key for traffic; for example 14:37:12
    /// maps to 14:00:00, so every update within that hour shares one period.
    /// </summary>
    private static DateTime CurrentTrafficPeriod
    {
        get
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
        }
    }

    private IDBTrafficManager? _idbTrafficManager;

    /// <summary>
    /// Resolved from the container on first use and cached, so the service only needs to be
    /// registered by the time StartLinuxAsync reads stored traffic.
    /// </summary>
    protected IDBTrafficManager IdbTrafficManager =>
        _idbTrafficManager ??= DependencyManager.Resolve<IDBTrafficManager>();

    private readonly INetworkManager _networkManager;

    /// <summary>
    /// Builds a proxy to the NetworkManager root object on the system bus and passes it to the
    /// internal constructor, which accepts any INetworkManager.
    /// </summary>
    public LinuxNetworkDeviceManager(
        ILoggerFactory loggerFactory,
        IMediator mediator,
        SettingsManager settingsManager,
        IPingService pingService)
        : this(loggerFactory, mediator, settingsManager, pingService,
            Tmds.DBus.Connection.System.CreateProxy<INetworkManager>(
                "org.freedesktop.NetworkManager",
                "/org/freedesktop/NetworkManager"))
    {
    }

    private readonly SemaphoreSlim _deviceLock;
    /// <summary>
    /// Created disabled; StartLinuxAsync makes it one-shot and sets the first interval, and every
    /// firing re-arms it for an hour.
    /// </summary>
    private readonly System.Timers.Timer _trafficCounterTimer = new() { Enabled = false };

    /// <summary>
    /// One wrapper per registered device, added and removed together with the matching _devices
    /// entry.
    /// </summary>
    private readonly List<INetworkInterfaceWrapper> _interfaces = [];

    /// <summary>
    /// Only these device types become managed devices; any other type is logged and skipped in
    /// OnDeviceAdded.
    /// </summary>
    private readonly HashSet<NMDeviceType> _whitelistedDevices =
    [
        NMDeviceType.Ethernet,
        NMDeviceType.Modem,
        NMDeviceType.Wifi,
        NMDeviceType.Generic,
        NMDeviceType.Wimax
    ];

    /// <summary>
    /// Keyed by D-Bus object path, the value that matches an added signal to its later removed
    /// signal.
    /// </summary>
    private readonly Dictionary<ObjectPath, INetworkDevice> _devices = [];

    /// <summary>
    /// The semaphore allows one device add or remove at a time.
    /// </summary>
    internal LinuxNetworkDeviceManager(
        ILoggerFactory loggerFactory,
        IMediator mediator,
        SettingsManager settingsManager,
        IPingService pingService,
        INetworkManager networkManager)
    {
        _loggerFactory = loggerFactory;
        _mediator = mediator;
        _settingsManager = settingsManager;
        _pingService = pingService;
        _networkManager = networkManager;
        _logger = _loggerFactory.CreateLogger<LinuxNetworkDeviceManager>();
        _deviceLock = new SemaphoreSlim(1, 1);
    }

    #region INetworkDeviceManager

    public IEnumerable<INetworkDevice> Devices => _devices.Values;

    /// <summary>
    /// True when Status is Established, and also when no device is registered, so with zero devices
    /// ConnectAsync returns at once.
    /// </summary>
    public bool IsConnected => Status == NetworkStatus.Established || _devices.Values.Count < 1;

    public NetworkStatus Status { get; private set; }

    /// <summary>
    /// First device whose own status is Established, in dictionary order; null when there is none.
    /// </summary>
    public INetworkDevice? CurrentInterface => _devices?.Values?.FirstOrDefault(x => x?.Status == NetworkStatus.Established);

    /// <summary>
    /// Sums the counters of every device, not only the active one, and counts a null device as 0;
    /// devices at 1000 and 250 bytes give 1250.
    /// </summary>
    public ulong CurrentInterfaceTrafficUsage => _devices?.Values.Aggregate((ulong)0, (acc, x) => acc + (x?.CurrentTrafficUsage ?? 0)) ?? 0;

    public IEnumerable<INetworkInterfaceWrapper> Interfaces => _interfaces;

    public IEnumerable<IModemNetworkDevice> Modems =>
        _devices?.Select(x => x.Value)?.OfType<IModemNetworkDevice>() ?? [];

    /// <summary>
    /// Interface names and priorities, in the order the wrappers were added.
    /// </summary>
    public NetworkInterfaceSetting[]? CurrentSettings => _interfaces?
        .Select(o => new NetworkInterfaceSetting
        {
            Name = o.Interface.Name,
            Priority = o.Priority
        }).ToArray();

    public event EventHandler<DeviceEventArgs>? DeviceAdded;
    public event EventHandler<DeviceEventArgs>? DeviceRemoved;
    public event EventHandler? ConnectionEstablished;
    public event EventHandler? ConnectionBroken;

    /// <summary>
    /// Does nothing when already connected; otherwise asks each device to connect, awaiting each in
    /// turn, then announces whichever device is Established now, which may be null.
    /// </summary>
    public async Task ConnectAsync()
    {
        if (IsConnected) return;

        INetworkDevice[] devices;
        await _deviceLock.WaitAsync();
        try
        {
            devices = Devices.ToArray();
        }
        finally
        {
            _deviceLock.Release();
        }

        foreach (INetworkDevice device in devices)
            await device.ConnectAsync();

        OnActiveInterfaceChanged(CurrentInterface);
    }
    
    /// <summary>
    /// Runs under _deviceLock through HandleDeviceAddedAsync. A path that is already known is
    /// removed first, so a repeated added signal replaces the old entry. The device is
    /// type-filtered, checked as managed, created and initialized before it is registered, so
    /// DeviceAdded subscribers only see initialized devices.
    /// </summary>
    private async Task<Unit> OnDeviceAdded(INMDevice device)
    {
        if (_devices.ContainsKey(device.ObjectPath))
            await OnDeviceRemoved(device);

        string interfaceName = await device.GetInterfaceAsync();
        NMDeviceType deviceType = await device.GetDeviceTypeAsync();
        if (!_whitelistedDevices.Contains(deviceType))
        {
            _logger.LogDebug("Skipped {interfaceName} ({deviceType}) because it's not in a list of allowed device types", interfaceName, deviceType);
            return Unit.Default;
        }

        bool managed = await device.GetManagedAsync();
        if (!managed)
        {
            _logger.LogDebug("Skipped {interfaceName} ({deviceType}) because it's not managed by NetworkManager", interfaceName, deviceType);
            return Unit.Default;
        }

        _logger.LogInformation("Device add {interfaceName}", interfaceName);
        INetworkDevice networkDevice = await CreateDeviceAsync(device);

        await networkDevice.InitializeAsync();

        // If the path is registered at this point, the new device is disposed and never announced.
        if (!_devices.TryAdd(device.ObjectPath, networkDevice))
        {
            _logger.LogWarning("Device {interfaceName} is already registered, skipping duplicate", interfaceName);
            networkDevice.Dispose();

            return Unit.Default;
        }

        // A priority the service menu's order saved (Reorder) comes back with its device, and its
        // route metric with it.
        var saved = _settingsManager.Settings.NetworkSettings.InterfaceSettings?.FirstOrDefault(s => s.Name == interfaceName);
        if (saved != null)
            await networkDevice.SetPriorityAsync(saved.Priority);
        _interfaces.Add(new NetworkInterfaceWrapper(networkDevice) { Priority = saved?.Priority ?? 0 });
        _interfaces.Sort();

        OnDeviceAdded(new DeviceEventArgs(networkDevice));

        _logger.LogInformation("Device added {interfaceName}", interfaceName);

        return Unit.Default;
    }

    /// <summary>
    /// Unknown paths are ignored. A known device loses its wrapper and is disposed before
    /// DeviceRemoved is raised with it. Returns a completed task so it fits the same
    /// Task&lt;Unit&gt; pipeline as adding.
    /// </summary>
    private Task<Unit> OnDeviceRemoved(INMDevice device)
    {
        if (_devices.Remove(device.ObjectPath, out INetworkDevice? networkDevice))
        {
            _interfaces.RemoveAll(x => x.Interface.Equals(networkDevice));
            _logger.LogInformation("Device removed {networkDevice.Name}", networkDevice.Name);

            networkDevice.Dispose();

            OnDeviceRemoved(new DeviceEventArgs(networkDevice));
        }
        
        return Task.FromResult(Unit.Default);
    }

    /// <summary>
    /// Holds the lock for the whole add and logs failures instead of throwing, so one bad device
    /// does not end the Concat pipeline that calls this.
    /// </summary>
    private async Task<Unit> HandleDeviceAddedAsync(INMDevice device)
    {
        await _deviceLock.WaitAsync();
        try
        {
            return await OnDeviceAdded(device);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to add network device {ObjectPath}", device?.ObjectPath);
            return Unit.Default;
        }
        finally
        {
            _deviceLock.Release();
        }
    }

    /// <summary>
    /// Same locking as adding, so a remove never overlaps an add in progress; failures are logged.
    /// </summary>
    private async Task<Unit> HandleDeviceRemovedAsync(INMDevice device)
    {
        await _deviceLock.WaitAsync();
        try
        {
            return await OnDeviceRemoved(device);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to remove network device {ObjectPath}", device?.ObjectPath);
            return Unit.Default;
        }
        finally
        {
            _deviceLock.Release();
        }
    }

    /// <summary>
    /// Logs an exception from an event subscriber so that it cannot terminate the Rx subscription
    /// that raised the event.
    /// </summary>
    private void SafeInvoke(Action action, string description)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Network event handler failed: {Description}", description);
        }
    }

    /// <summary>
    /// Read on each drop, so a changed setting applies from the next drop.
    /// </summary>
    private TimeSpan GetConnectionTimeout()
    {
        return _settingsManager?.Settings?.NetworkSettings?.ConnectionTimeout ?? DefaultConnectionTimeout;
    }

    /// <summary>
    /// Publishes enable for Established and disable for every other status. Failures are logged and
    /// Unit is returned, so the Concat chain keeps running.
    /// </summary>
    private async Task<Unit> PublishReceivePaymentsAsync(NetworkStatus status, CancellationToken cancellationToken)
    {
        try
        {
            if (status == NetworkStatus.Established)
                await _mediator.Publish(new EnableReceivePayments(NotificationModuleType.NetworkServer), cancellationToken);
            else
                await _mediator.Publish(new DisableReceivePayments(NotificationModuleType.NetworkServer), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to publish receive payments state for {Status}", status);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Wifi and Modem get their own classes; every other allowed type uses the generic
    /// NetworkDevice.
    /// </summary>
    private async Task<INetworkDevice> CreateDeviceAsync(INMDevice device)
    {
        return await device.GetDeviceTypeAsync() switch
        {
            NMDeviceType.Wifi => new WirelessNetworkDevice(_loggerFactory, _networkManager, device, _settingsManager),
            NMDeviceType.Modem => new ModemNetworkDevice(_loggerFactory, _networkManager, device, _settingsManager),
            _ => new NetworkDevice(_loggerFactory, _networkManager, device, _settingsManager),
        };
    }

    /// <summary>
    /// When wireless is off, the property watcher is registered before WirelessEnabled is set, so
    /// the change signal cannot be missed. Start-up then waits here until the signal reports true.
    /// Errors are logged and start-up goes on.
    /// </summary>
    private async Task EnableWirelessAsync()
    {
        try
        {
            bool wirelessEnabled = await _networkManager.GetWirelessEnabledAsync();
            if (!wirelessEnabled)
            {
                _logger.LogInformation("Wifi is disabled. Enabling..");

                using SemaphoreSlim semaphore = new(0);
                using IDisposable watcher = await _networkManager.WatchPropertiesAsync(changed =>
                {
                    // Only a WirelessEnabled change whose value is true releases the waiting call.
                    if (changed.GetStruct<bool>("WirelessEnabled") is { } enabled && enabled)
                        semaphore.Release();
                });

                await _networkManager.SetWirelessEnabledAsync(true);

                await semaphore.WaitAsync();
                _logger.LogInformation("Wifi enabled");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enable wireless");
        }
    }

    /// <summary>
    /// Turns off NetworkManager's own connectivity checking; a failure only logs a warning.
    /// </summary>
    private async Task DisableConnectivityCheck()
    {
        try
        {
            await _networkManager.SetConnectivityCheckEnabledAsync(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to disable NetworkManager connectivity check, continuing.");
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await StartLinuxAsync(cancellationToken);
    }

    private async Task StartLinuxAsync(CancellationToken cancellationToken)
    {
        await EnableWirelessAsync();
        await DisableConnectivityCheck();

        // Merges added and removed signals into one stream of (device, added) pairs. Select calls
        // a handler as each signal arrives, and the semaphore keeps the handlers from overlapping.
        // Concat awaits the resulting tasks in arrival order. The watch starts before the initial
        // enumeration so devices appearing meanwhile are not lost; one seen twice is replaced by
        // OnDeviceAdded.
        Observable.Create<(INMDevice Device, bool Added)>(observer =>
            {
                Task<IDisposable> addedWatcher = _networkManager.WatchDeviceAddedAsync(d => observer.OnNext((d, true)));
                Task<IDisposable> removedWatcher = _networkManager.WatchDeviceRemovedAsync(d => observer.OnNext((d, false)));
                return new CompositeDisposable(
                    Disposable.Create(() => addedWatcher.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion)),
                    Disposable.Create(() => removedWatcher.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion)));
            })
            .TakeUntil(_disposed)
            .Select(change => change.Added ? HandleDeviceAddedAsync(change.Device) : HandleDeviceRemovedAsync(change.Device))
            .Concat()
            .Subscribe(_ => { }, ex => _logger.LogError(ex, "Network device updates subscription failed"));

        try
        {
            // Registers devices present at start, each under the same lock as signalled ones.
            foreach (INMDevice device in await _networkManager.GetDevicesAsync())
                await HandleDeviceAddedAsync(device);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enumerate network devices");
        }

        // Stays Unknown if the read fails, which maps to NetworkStatus.None below.
        NMState currentState = NMState.Unknown;
        try
        {
            currentState = await _networkManager.GetStateAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get NetworkManager state");
        }

        // Starts with the state read above, then follows StateChanged signals. ConnectedGlobal and
        // ConnectedSite both count as Established, and unlisted states become None. Replay(1) with
        // RefCount shares one D-Bus watch among the subscribers below and hands each later
        // subscriber the latest status.
        IObservable<NetworkStatus> statusStream = Observable.Create<NMState>(observer =>
            _networkManager.WatchStateChangedAsync(observer.OnNext))
            .StartWith(currentState)
            .TakeUntil(_disposed)
            .Select(state => state switch
            {
                NMState.Connecting => NetworkStatus.Establishing,
                NMState.Disconnecting => NetworkStatus.Disconnecting,
                NMState.Disconnected => NetworkStatus.Disconnected,
                NMState.ConnectedGlobal => NetworkStatus.Established,
                NMState.ConnectedSite => NetworkStatus.Established,
                _ => NetworkStatus.None,
            })
            .DistinctUntilChanged()
            .Replay(bufferSize: 1)
            .RefCount();

        statusStream.Subscribe(o => Status = o, ex => _logger.LogError(ex, "Network status subscription failed"));
        // Raises ConnectionEstablished for Established and ConnectionBroken for any other status,
        // including the first value at start-up.
        statusStream.DistinctUntilChanged()
            .TakeUntil(_disposed)
            .Subscribe(status =>
            {
                if (status == NetworkStatus.Established)
                    SafeInvoke(OnConnectionEstablished, nameof(OnConnectionEstablished));
                else
                    SafeInvoke(OnConnectionBroken, nameof(OnConnectionBroken));
            }, ex => _logger.LogError(ex, "Network connection state subscription failed"));

        // A non-established status waits for the connection timeout, then polls every 200 ms until
        // no payment is processing, and only then passes on. Switch drops a pending wait when a
        // newer status arrives. With a 5-minute timeout, a drop at 10:00 that reconnects at 10:03
        // never disables payments. A drop lasting past 10:05, with a payment running until 10:06,
        // disables them at the first poll after 10:06.
        statusStream
            .Select(status =>
            {
                if (status != NetworkStatus.Established)
                {
                    return Observable
                        .Timer(GetConnectionTimeout())
                        .SelectMany(_ =>
                            Observable
                                .Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(200))
                                .Where(_ => !global::Utilities.PaymentProcessing.IsBusy)
                                .Take(1))
                        .Select(_ => status);
                }

                return Observable.Return(status);
            })
            .Switch()
            .Select(status => PublishReceivePaymentsAsync(status, cancellationToken))
            .Concat()
            .Subscribe(_ => { }, ex => _logger.LogError(ex, "Receive payments state subscription failed"));

        // On each change to Established, announces the first Established device; nothing is
        // announced if no device reports Established yet.
        statusStream.DistinctUntilChanged()
            .TakeUntil(_disposed)
            .Subscribe(status =>
            {
                if (status == NetworkStatus.Established)
                {
                    INetworkDevice? activeDevice = CurrentInterface;
                    if (activeDevice != null)
                    {
                        SafeInvoke(() => OnActiveInterfaceChanged(activeDevice), nameof(OnActiveInterfaceChanged));
                    }
                }
            }, ex => _logger.LogError(ex, "Active interface subscription failed"));

        // One-shot timer; TrafficCounterTimerFire re-arms it after each update.
        _trafficCounterTimer.AutoReset = false;
        _trafficCounterTimer.Elapsed += TrafficCounterTimerFire;

        // Seeds the baseline so that bytes already stored for this hour count as recorded. With
        // counters totalling 5000 and 1200 stored, the baseline is 3800 and the first update sends
        // 1200. A negative stored value counts as 0, and a total below the stored amount gives a
        // baseline of 0.
        try
        {
            var currentPeriod = IdbTrafficManager.GetTrafficByPeriod(CurrentTrafficPeriod);
            var periodTraffic = (ulong)(currentPeriod < 0 ? 0 : currentPeriod);
            var currentTraffic = CurrentInterfaceTrafficUsage;
            _previousTrafficUsage = currentTraffic > periodTraffic ? currentTraffic - periodTraffic : 0uL;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read stored traffic usage");
        }

        UpdateTrafficUsage();

        // First delay lasts until local minute 59: at 14:20:45 it is 39 minutes, firing at
        // 14:59:45. At minute 59 it waits a full hour.
        TimeSpan time = DateTime.Now.TimeOfDay;
        double _interval = TimeSpan.FromMinutes(59 - time.Minutes).TotalMilliseconds;
        if (time.Minutes >= 59)
            _interval = TimeSpan.FromHours(1).TotalMilliseconds;

        _trafficCounterTimer.Interval = _interval;
        _trafficCounterTimer?.Start();
        
        try
        {
            // Connects last, after every subscription exists, so the state changes it causes reach
            // them.
            await ConnectAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to connect network devices on start");
        }
    }

    /// <summary>
    /// Runs the update on the thread pool. The timer restarts only after the update finishes, so
    /// each next firing comes one hour after the previous update ends.
    /// </summary>
    private void TrafficCounterTimerFire(object? sender, ElapsedEventArgs e)
    {
        Task.Run(() =>
        {
            _trafficCounterTimer.Stop();
            _trafficCounterTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
            UpdateTrafficUsage();
            _trafficCounterTimer?.Start();
        });
    }

    /// <summary>
    /// Sends the growth of the summed counters since the last call, for the current UTC hour, then
    /// makes the current sum the baseline. If the sum fell below the baseline, as when a device is
    /// removed, the whole current sum counts as new. With baseline 3800, a current sum of 5000
    /// sends 1200 and a current sum of 900 sends 900.
    /// </summary>
    private void UpdateTrafficUsage()
    {
        _deviceLock.Wait();
        try
        {
            _logger.LogInformation(
                $"Оновлення статистики використаного трафіку. Мережевих пристроїв: {_devices?.Count}, " +
                $"Всього використано: {CurrentInterfaceTrafficUsage} байт. попереднє значення: {_previousTrafficUsage} байт.");
            if (Devices is IEnumerable<INetworkDevice> devices)
            {
                foreach (var network in devices)
                {
                    if (network == null)
                        return;

                    _logger.LogInformation($"Name: {network.Name}, CurrentTrafficUsage: {network.CurrentTrafficUsage}");
                }
            }

            var current = CurrentInterfaceTrafficUsage;
            var traffic = _previousTrafficUsage > current ? current : current - _previousTrafficUsage;
            _previousTrafficUsage = current;
            // The baseline has already moved before this send, so bytes from a failed send are not
            // counted again on the next call.
            _mediator.Send(new UpdateTrafficByPeriod(CurrentTrafficPeriod, (long)traffic)).RunSync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
        }
        finally
        {
            _deviceLock.Release();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await StopLinuxAsync(cancellationToken);
    }

    /// <summary>
    /// Runs at most once. Signalling _disposed completes every TakeUntil pipeline, and only then is
    /// the subject disposed. The timer is stopped and unhooked, and each device is disposed while
    /// its entry stays in the dictionary.
    /// </summary>
    private Task StopLinuxAsync(CancellationToken cancellationToken)
    {
        if (Interlocked.Exchange(ref _stopped, 1) == 1)
            return Task.CompletedTask;

        _disposed.OnNext(Unit.Default);
        _disposed.OnCompleted();
        _disposed.Dispose();

        _trafficCounterTimer.Stop();
        _trafficCounterTimer.Elapsed -= TrafficCounterTimerFire;

        foreach (INetworkDevice d in _devices.Values)
            d.Dispose();

        return Task.CompletedTask;
    }

    #region Protected methods

    protected virtual void OnDeviceAdded(DeviceEventArgs e)
    {
        DeviceAdded?.Invoke(this, e);
    }

    protected virtual void OnDeviceRemoved(DeviceEventArgs e)
    {
        DeviceRemoved?.Invoke(this, e);
    }

    protected virtual void OnConnectionEstablished()
    {
        ConnectionEstablished?.Invoke(this, EventArgs.Empty);
    }

    public virtual void OnConnectionBroken()
    {
        ConnectionBroken?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #endregion

    #region INetworkManager

    /// <summary>
    /// Sorts the interfaces by the priorities the service menu set, gives each device's connection
    /// the route metric of its priority (NetworkManager's, through SetPriorityAsync), puts the order
    /// into the settings the caller saves and tells listeners the collection changed.
    /// </summary>
    public void Reorder()
    {
        _interfaces.Sort();
        TaskHelper.RunSync(async () =>
        {
            foreach (INetworkInterfaceWrapper wrapper in _interfaces)
                await wrapper.Interface.SetPriorityAsync(wrapper.Priority);
        });
        _settingsManager.Settings.NetworkSettings.InterfaceSettings = CurrentSettings;
        NotifyPropertyChanged(nameof(Interfaces));
    }

    public event EventHandler<NetworkInterfaceEventArgs>? ActiveInterfaceChanged;

    /// <summary>
    /// Wraps the device, which may be null, and passes it to the wrapper overload.
    /// </summary>
    protected virtual void OnActiveInterfaceChanged(INetworkDevice? newDevice)
    {
        var nWrap = new NetworkInterfaceWrapper(newDevice);
        OnActiveInterfaceChanged(nWrap);
    }

    /// <summary>
    /// Waits for the mediator publish to finish before raising ActiveInterfaceChanged. A null
    /// wrapper or device yields a null interface in both.
    /// </summary>
    protected virtual void OnActiveInterfaceChanged(INetworkInterfaceWrapper? newDevice)
    {
        EventHandler<NetworkInterfaceEventArgs>? evt = ActiveInterfaceChanged;
        _mediator?.Publish(new ActiveInterfaceChangedEvent(newDevice?.Interface)).RunSync();

        evt?.Invoke(this, new NetworkInterfaceEventArgs { Interface = newDevice?.Interface ?? default });
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region  INetworkConnectionManager

    /// <summary>
    /// True only when NetworkManager reports full connectivity and the ping service also succeeds.
    /// Any other connectivity returns false without pinging, and an exception is logged and gives
    /// false.
    /// </summary>
    public async Task<bool> CheckConnectionExists(CancellationToken token, bool setActiveInterface = false)
    {
        try
        {
            var connectivity = await _networkManager.CheckConnectivityAsync();
            if (connectivity == NMConnectivityState.NmConnectivityFull)
                return await PingAsync(token);

            return false;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
        return false;
    }
    private Task<bool> PingAsync(CancellationToken token)
    {
        return _pingService.PingAsync(token);
    }
    #endregion
}
