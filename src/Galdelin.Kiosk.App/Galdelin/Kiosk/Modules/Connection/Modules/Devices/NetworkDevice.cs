/*
 * Presents one NetworkManager device, reached over D-Bus, as an INetworkDevice for the kiosk.
 * InitializeAsync primes the traffic counters, starts a statistics watcher and starts a
 * device-state watcher. Each state change refreshes cached snapshots through
 * UpdatePropertiesAsync, and most getters read those snapshots rather than querying D-Bus live.
 * Connect, disconnect and reconnect act on the device's active connection, wait for its final
 * state and then refresh the snapshots. Dispose fires the Disposed subject, which ends every
 * watcher that InitializeAsync started.
 */
using Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.Utility;
using Interfaces.Network.Enums;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices
{
    internal class NetworkDevice : INetworkDevice
    {
        /// <summary>
        /// Reason from the latest state change, which DeviceIsPresent reads; a Failed to
        /// Disconnected step with reason None does not overwrite an earlier non-None reason, so a
        /// recorded Removed survives that follow-up event.
        /// </summary>
        private NMDeviceStateReason _lastReason;

        /// <summary>
        /// Snapshot of the active connection; only UpdatePropertiesAsync sets it, and it is null
        /// while the device has no active connection.
        /// </summary>
        protected ActiveConnectionProperties? ActiveConnection;

        protected readonly INetworkManager NetworkManager;
        protected readonly INMDevice Device;
        protected readonly ILogger Logger;


        protected readonly SettingsManager SettingsManager;
        /// <summary>
        /// Each of these settings shortcuts yields null as soon as any link in the chain is
        /// missing.
        /// </summary>
        protected Settings? Settings => SettingsManager?.Settings;
        protected NetworkSettings? NetworkSettings => Settings?.NetworkSettings;
        protected ModemSettings? ModemSettings => NetworkSettings?.ModemSettings;
        protected GprsSettings? GprsSettings => SettingsManager.GprsSettings;

        /// <summary>
        /// Emitting on this subject ends every TakeUntil(Disposed) stream set up in
        /// InitializeAsync.
        /// </summary>
        protected readonly Subject<Unit> Disposed = new();

        /// <summary>
        /// Starts empty, so the getters return defaults until the first UpdatePropertiesAsync call
        /// completes.
        /// </summary>
        protected DeviceProperties DeviceProperties = new();
        protected IP4ConfigProperties? Ip4Properties = new();

        /// <summary>
        /// Receive and transmit counters fed by the statistics watcher; CurrentTrafficUsage reports
        /// their TotalBytes.
        /// </summary>
        protected readonly DeviceStats DeviceStats = new();

        public NetworkDevice(ILoggerFactory loggerFactory, INetworkManager networkManager, INMDevice device, SettingsManager settingsManager)
        {
            // The category comes from GetType, so a derived device logs under its own type name.
            Logger = loggerFactory.CreateLogger(GetType());
            NetworkManager = networkManager;
            Device = device;
            SettingsManager = settingsManager;
        }

        /// <summary>
        /// The D-Bus object path is used as the stable identifier for the device.
        /// </summary>
        public string Id => Device.ObjectPath.ToString();

        /// <summary>
        /// Prefers the device's own Ip4Address; otherwise it flattens the AddressData entries,
        /// keeps string values under the "address" key, parses them, and returns the first result,
        /// which is null when that first value fails to parse.
        /// </summary>
        public virtual IPAddress? UnicastIP => DeviceProperties.Ip4Address ?? Ip4Properties?.AddressData.SelectMany(x => x.AsEnumerable())
                                                                                                          .Where(o => o.Key == "address")
                                                                                                          .Select(o => o.Value)
                                                                                                          .OfType<string>()
                                                                                                          .Select(o => IPAddress.TryParse(o, out IPAddress? d) ? d : null)
                                                                                                          .FirstOrDefault();

        /// <summary>
        /// Yields every parsed nameserver address and drops unparseable ones; the whole sequence is
        /// null, not empty, when no IPv4 configuration was loaded.
        /// </summary>
        public virtual IEnumerable<IPAddress> DnsAdresses => Ip4Properties?.NameserverData.SelectMany(x => x.AsEnumerable())
                                                                                           .Where(o => o.Key == "address")
                                                                                           .Select(o => o.Value)
                                                                                           .OfType<string>()
                                                                                           .Select(o => IPAddress.TryParse(o, out IPAddress? d) ? d : null)
                                                                                           .Where(o => o != null);

        public virtual string? Gateway => Ip4Properties?.Gateway;

        public virtual NetworkStatus Status
        {
            get
            {
                // All intermediate activation states count as Enabling; Disconnected maps to
                // Disabled and Unavailable to Disabling, while any other state, such as Unmanaged
                // or Failed, falls through to Disconnected.
                return DeviceProperties.State switch
                {
                    NMDeviceState.Activated => NetworkStatus.Enabled,
                    NMDeviceState.Prepare or
                    NMDeviceState.Config or
                    NMDeviceState.IpConfig or
                    NMDeviceState.IpCheck or
                    NMDeviceState.Secondaries => NetworkStatus.Enabling,
                    NMDeviceState.Deactivating => NetworkStatus.Disconnecting,
                    NMDeviceState.Disconnected => NetworkStatus.Disabled,
                    NMDeviceState.Unavailable => NetworkStatus.Disabling,
                    _ => NetworkStatus.Disconnected
                };
            }
        }

        /// <summary>
        /// Only Ethernet, Modem and Wifi device types are recognised; every other NetworkManager
        /// type reports Unknown.
        /// </summary>
        public virtual NetworkInterfaceType Type => DeviceProperties.DeviceType switch
        {
            NMDeviceType.Ethernet => NetworkInterfaceType.Ethernet,
            NMDeviceType.Modem => NetworkInterfaceType.GenericModem,
            NMDeviceType.Wifi => NetworkInterfaceType.Wireless80211,
            _ => NetworkInterfaceType.Unknown
        };

        public virtual string? FullName => DeviceProperties.Interface;
        public virtual string? SerialNumber => DeviceProperties.Udi;

        /// <summary>
        /// For example, a driver named "e1000" with version "7.3" gives "e1000 (7.3)".
        /// </summary>
        public virtual string? Description => $"{DeviceProperties.Driver} ({DeviceProperties.DriverVersion})";

        public virtual string Info => $"{Name} [{Status}]";
        // The service menu's interface list shows each device by its text.
        public override string ToString() => Info;
        public virtual string? Name => DeviceProperties.Interface;

        /// <summary>
        /// Base values for devices without modem data; SignalQuality is fixed at 100 and the text
        /// values are null.
        /// </summary>
        public virtual string? Balance => null;
        public virtual string? PhoneNumber => null;
        public virtual uint SignalQuality => 100;
        public virtual string? LocationData => null;
        public virtual ulong CurrentTrafficUsage => DeviceStats.TotalBytes;

        public virtual async Task InitializeAsync()
        {
            // Statistics proxy on the system bus at the same object path as the device.
            IStatistics stats = Tmds.DBus.Connection.System.CreateProxy<IStatistics>("org.freedesktop.NetworkManager", Device.ObjectPath);

            try
            {
                // Loads the initial counters; a failure is only logged, and setup continues with
                // the counters left at zero.
                var statistics = await stats.GetAllAsync();
                DeviceStats.RxBytes = statistics.RxBytes;
                DeviceStats.TxBytes = statistics.TxBytes;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            // Asks NetworkManager to refresh the counters every 16 ms, so TxBytes and RxBytes
            // changes arrive through the property watcher below.
            await stats.SetAsync("RefreshRateMs", (uint)16);
            Observable.Create<PropertyChanges>(async observer => await stats.WatchPropertiesAsync(observer.OnNext))
                                       .TakeUntil(Disposed)
                                       .Subscribe(changes =>
                                       {
                                           // A change notification may carry only one of the two
                                           // counters, so a missing counter keeps its previous
                                           // value.
                                           ulong? txBytes = changes.GetStruct<ulong>("TxBytes");
                                           ulong? rxBytes = changes.GetStruct<ulong>("RxBytes");

                                           DeviceStats.RxBytes = rxBytes ?? DeviceStats.RxBytes;
                                           DeviceStats.TxBytes = txBytes ?? DeviceStats.TxBytes;
                                       });

            // The stream completes when the device turns Unmanaged. Replay(1).RefCount shares one
            // D-Bus watch between the two subscribers below and hands the latest state to the one
            // that subscribes second.
            var state = Observable.Create<(NMDeviceState State, NMDeviceState Old, NMDeviceStateReason Reason)>(async observer =>
                                       await Device.WatchStateChangedAsync(data =>
                                       {
                                           observer.OnNext(data);

                                           if (data.Item1 == NMDeviceState.Unmanaged)
                                               observer.OnCompleted();
                                       }))
                                       .TakeUntil(Disposed)
                                       .Replay(1)
                                       .RefCount();

            state.Subscribe(data =>
            {
                // Ignores the None-reason Disconnected event that follows a Failed state, so the
                // meaningful failure reason stays recorded.
                if (data.Reason == NMDeviceStateReason.None &&
                    data.State == NMDeviceState.Disconnected &&
                    data.Old == NMDeviceState.Failed &&
                    _lastReason != NMDeviceStateReason.None)
                    return;

                _lastReason = data.Reason;
            });

            // Each state change other than Unmanaged triggers a property refresh; errors are
            // logged and swallowed so that one failed refresh does not end the subscription.
            state.Where(o => o.State != NMDeviceState.Unmanaged)
                 .SwitchMapTo(async (data, token) =>
                 {
                     Logger.LogDebug($"[{Name}] State: {data.State}, old: {data.Old}, reason: {data.Reason}");

                     try
                     {
                         await UpdatePropertiesAsync();
                     }
                     catch (Exception ex)
                     {
                         Logger.LogError(ex, $"[{Name}] Failed state: {data.State}, old: {data.Old}, reason: {data.Reason}");
                     }

                     return Unit.Default;
                 })
                .Subscribe();

            // Loads the snapshots once up front so the getters have data before any state change
            // arrives.
            await UpdatePropertiesAsync();
        }

        public virtual async Task<bool> ConnectAsync()
        {
            // If the device has no enabled active connection, NetworkManager is asked to activate
            // one, but only when the device has at least one available connection; passing the
            // root path as the connection lets NetworkManager choose which one.
            IActiveConnection activeConnection = await Device.GetActiveConnectionAsync();

            if (!activeConnection.IsEnabled())
            {
                var connections = await Device.GetAvailableConnectionsAsync();

                if (connections.Any())
                    activeConnection = await NetworkManager.ActivateConnectionAsync(ObjectPath.Root, Device, ObjectPath.Root);
                else
                    return false;
            }

            // Both waits are created before either is awaited; whichever state comes first decides
            // the result, which is true only when it is Activated.
            var activated = activeConnection.WaitConnectionState(NMActiveConnectionState.Activated);
            var disconnected = activeConnection.WaitConnectionState(NMActiveConnectionState.Deactivated);
            var result = await Task.WhenAny(activated, disconnected);

            Logger.LogInformation("Connection finished");

            // Refreshes the snapshots so the getters reflect the new state before the caller sees
            // the result.
            await UpdatePropertiesAsync();

            Logger.LogInformation("Device properties updated");

            return (await result) == NMActiveConnectionState.Activated;
        }

        public virtual async Task<bool> ReconnectAsync()
        {
            // The result of DisconnectAsync is ignored; the outcome of the reconnect depends only
            // on the connect step.
            await DisconnectAsync();

            return await ConnectAsync();
        }

        public virtual async Task<bool> DisconnectAsync()
        {
            // A device with no enabled active connection already counts as disconnected and
            // returns true straight away.
            IActiveConnection activeConnection = await Device.GetActiveConnectionAsync();

            if (activeConnection.IsEnabled())
            {
                // The wait starts before the deactivation request is sent, so the Deactivated
                // transition cannot occur before it is being watched.
                var deactivated = activeConnection.WaitConnectionState(NMActiveConnectionState.Deactivated);

                await Task.WhenAll(deactivated, NetworkManager.DeactivateConnectionAsync(activeConnection));

                Logger.LogInformation("Disconnection finished");

                await UpdatePropertiesAsync();

                Logger.LogInformation("Device properties updated");

                return await deactivated == NMActiveConnectionState.Deactivated;
            }

            return true;
        }

        /// <summary>
        /// Reports false only after a state change with reason Removed has been recorded.
        /// </summary>
        public virtual bool DeviceIsPresent => _lastReason != NMDeviceStateReason.Removed;

        /// <summary>
        /// Null in the base class; only derived devices fill in operator and identity data.
        /// </summary>
        public virtual string? OperatorName { get; }
        public virtual string? EMEI { get; }
        public virtual string? IMSI { get; }
        public virtual string? Mode { get; }

        public virtual InterfaceType InterfaceType => InterfaceType.Primary;

        /// <summary>
        /// Stops the watchers first by emitting, then completes and disposes the subject.
        /// </summary>
        public virtual void Dispose()
        {
            Disposed.OnNext(Unit.Default);
            Disposed.OnCompleted();
            Disposed.Dispose();
        }

        protected virtual async Task UpdatePropertiesAsync()
        {
            // Replaces the snapshot as a whole; the IPv4 and active-connection snapshots are
            // reloaded only when their object paths exist and are otherwise set to null.
            DeviceProperties = await Device.GetAllAsync();

            if (DeviceProperties.Ip4Config.ObjectPath.Exists())
            {
                Ip4Properties = await DeviceProperties.Ip4Config.GetAllAsync();
            }
            else
            {
                Ip4Properties = null;
            }

            if (DeviceProperties.ActiveConnection.ObjectPath.Exists())
            {
                ActiveConnection = await DeviceProperties.ActiveConnection.GetAllAsync();
            }
            else
            {
                ActiveConnection = null;
            }

            // Raises PropertyChanged with this method's name instead of a property name, so
            // listeners get one notification per refresh.
            this.OnPropertyChanged(nameof(UpdatePropertiesAsync));
        }

        public async Task<bool> SetPriorityAsync(int priority)
        {
            // An activated device has its applied connection edited and reapplied in place;
            // otherwise the stored settings of its first available connection are rewritten, and
            // false is returned when no such connection exists.
            if ((await Device.GetStateAsync()) == NMDeviceState.Activated)
            {
                var record = await Device.GetAppliedConnectionAsync(default);

                UpdateSettingsPriority(priority, record.Connection);

                await Device.ReapplyAsync(record.Connection, record.VersionId, default);

                return true;
            }
            else
            {
                var connections = await Device.GetAvailableConnectionsAsync();
                var connection = connections.FirstOrDefault();

                if (connection != null && connection.ObjectPath.Exists())
                {
                    var settings = await connection.GetSettingsAsync();

                    UpdateSettingsPriority(priority, settings);

                    await connection.UpdateAsync(settings);

                    return true;
                }
            }

            return false;
        }

        protected virtual void UpdateSettingsPriority(int priority, IDictionary<string, IDictionary<string, object>> settings)
        {
            // The route metric rises with priority, so priority 0 gives 100 and priority 2 gives
            // 300; lower metrics win route selection. Autoconnect lets the profile come up on its
            // own.
            settings.Set("ipv4.route-metric", ((priority + 1) * 100));
            settings.Set("connection.autoconnect", true);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public global::SettingsConfig.PPPSettings.GprsSetting? GetGPRSSettings(string MCCMNC)
        {
            if (GprsSettings.Settings != null)
            {
                // Matches on MCC and MNC joined as strings, so "250" and "01" match the code
                // "25001". If no entry matches, it falls back to the first entry whose Name equals
                // the modem Brand, and it returns null when neither search finds an entry.
                var settings = (from o in GprsSettings.Settings
                                where o.MCC + o.MNC == MCCMNC
                                select o).FirstOrDefault() ?? (from o in GprsSettings.Settings
                                                               where ModemSettings != null && o.Name == ModemSettings.Brand
                                                               select o).FirstOrDefault();

                return settings;
            }

            return null;
        }
    }
}
