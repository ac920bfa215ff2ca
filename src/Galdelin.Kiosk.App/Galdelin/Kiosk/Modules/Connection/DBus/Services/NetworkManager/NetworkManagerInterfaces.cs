/*
 * NetworkManager's D-Bus objects as Tmds.DBus proxy interfaces: the manager itself, devices and
 * their statistics, active connections, connection profiles, IP and DHCP configurations, Wi-Fi
 * devices and access points. Each interface carries the methods and signals the connection module
 * calls, plus the org.freedesktop.DBus.Properties members that the property classes and the
 * extension classes beside it read. The interfaces are internal like their property classes, so
 * the assembly lets Tmds.DBus's generated proxies see them.
 */
using System.Runtime.CompilerServices;
using Tmds.DBus;

[assembly: InternalsVisibleTo(Tmds.DBus.Connection.DynamicAssemblyName)]

namespace Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager
{
    /// <summary>
    /// Root manager object; its device list, signals and properties are the entry points to the
    /// per-device proxies below.
    /// </summary>
    [DBusInterface("org.freedesktop.NetworkManager")]
    interface INetworkManager : IDBusObject
    {
        /// <summary>
        /// Returns proxies for the devices NetworkManager has currently realized.
        /// </summary>
        Task<INMDevice[]> GetDevicesAsync();
        /// <summary>
        /// Activates a saved connection profile on the device; specificObject narrows the choice,
        /// such as an access point path, and the returned proxy follows the activation.
        /// </summary>
        Task<IActiveConnection> ActivateConnectionAsync(ObjectPath connection, INMDevice device, ObjectPath specificObject);
        Task DeactivateConnectionAsync(IActiveConnection activeConnection);
        /// <summary>
        /// Runs a connectivity check now and returns its result; this needs connectivity checking
        /// to be enabled, which SetConnectivityCheckEnabledAsync switches.
        /// </summary>
        Task<NMConnectivityState> CheckConnectivityAsync();
        /// <summary>
        /// Each Watch method subscribes to a signal, and the returned object must be disposed to
        /// unsubscribe.
        /// </summary>
        Task<IDisposable> WatchDeviceAddedAsync(Action<INMDevice> handler, Action<Exception> onError = null);
        Task<IDisposable> WatchDeviceRemovedAsync(Action<INMDevice> handler, Action<Exception> onError = null);
        Task<IDisposable> WatchStateChangedAsync(Action<NMState> handler, Action<Exception> onError = null);
        /// <summary>
        /// GetAsync, SetAsync and WatchPropertiesAsync map to org.freedesktop.DBus.Properties; the
        /// extension class below wraps them with fixed property names and types.
        /// </summary>
        Task<T> GetAsync<T>(string prop);
        Task SetAsync(string prop, object val);
        Task<IDisposable> WatchPropertiesAsync(Action<PropertyChanges> handler);
    }

    static class NetworkManagerExtensions
    {
        public static Task<NMState> GetStateAsync(this INetworkManager o) => o.GetAsync<NMState>("State");
        public static Task<bool> GetWirelessEnabledAsync(this INetworkManager o) => o.GetAsync<bool>("WirelessEnabled");
        /// <summary>
        /// Switches the Wi-Fi radios on or off for the whole system.
        /// </summary>
        public static Task SetWirelessEnabledAsync(this INetworkManager o, bool val) => o.SetAsync("WirelessEnabled", val);
        public static Task SetConnectivityCheckEnabledAsync(this INetworkManager o, bool val) => o.SetAsync("ConnectivityCheckEnabled", val);
    }

    [DBusInterface("org.freedesktop.NetworkManager.Device")]
    interface INMDevice : IDBusObject
    {
        /// <summary>
        /// Returns the settings in effect on the device, keyed by setting name and then by key,
        /// with a version id that Reapply takes back.
        /// </summary>
        Task<(IDictionary<string, IDictionary<string, object>> Connection, ulong VersionId)> GetAppliedConnectionAsync(uint flags);
        /// <summary>
        /// Applies changed settings without a full reactivation; a non-zero versionId must still
        /// match the applied version, so a change made in between makes the call fail.
        /// </summary>
        Task ReapplyAsync(IDictionary<string, IDictionary<string, object>> connection, ulong versionId, uint flags);
        /// <summary>
        /// The arguments come as new state, old state, reason, unlike ModemManager's old-then-new
        /// order.
        /// </summary>
        Task<IDisposable> WatchStateChangedAsync(Action<(NMDeviceState NewState, NMDeviceState OldState, NMDeviceStateReason Reason)> handler, Action<Exception> onError = null);
        Task<T> GetAsync<T>(string prop);
        Task<DeviceProperties> GetAllAsync();
        Task SetAsync(string prop, object val);
        Task<IDisposable> WatchPropertiesAsync(Action<PropertyChanges> handler);
    }

    /// <summary>
    /// SetAsync is the way to set RefreshRateMs, and the byte counters update only while that rate
    /// is non-zero.
    /// </summary>
    [DBusInterface("org.freedesktop.NetworkManager.Device.Statistics")]
    interface IStatistics : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<StatisticsProperties> GetAllAsync();
        Task SetAsync(string prop, object val);
        Task<IDisposable> WatchPropertiesAsync(Action<PropertyChanges> handler);
    }

    [DBusInterface("org.freedesktop.NetworkManager.Connection.Active")]
    interface IActiveConnection : IDBusObject
    {
        /// <summary>
        /// The reason stays a bare uint here, not one of the enums.
        /// </summary>
        Task<IDisposable> WatchStateChangedAsync(Action<(NMActiveConnectionState State, uint Reason)> handler, Action<Exception> onError = null);
        Task<T> GetAsync<T>(string prop);
        Task<ActiveConnectionProperties> GetAllAsync();
    }

    /// <summary>
    /// The fields of org.freedesktop.NetworkManager.Connection.Active that the devices read.
    /// </summary>
    [Dictionary]
    class ActiveConnectionProperties
    {
        public string Id;
        public string Uuid;
        public string Type;
        /// <summary>
        /// For a Wi-Fi connection this is the access point in use.
        /// </summary>
        public ObjectPath SpecificObject;
        public NMActiveConnectionState State;
        /// <summary>
        /// True when this connection holds the default IPv4 route.
        /// </summary>
        public bool Default;
    }

    [DBusInterface("org.freedesktop.NetworkManager.Settings.Connection")]
    interface INMConnection : IDBusObject
    {
        Task<IDictionary<string, IDictionary<string, object>>> GetSettingsAsync();
        /// <summary>
        /// Replaces the whole profile, so callers pass the complete settings read by
        /// GetSettingsAsync with their changes merged in, not only the changed keys.
        /// </summary>
        Task UpdateAsync(IDictionary<string, IDictionary<string, object>> properties);
    }

    [DBusInterface("org.freedesktop.NetworkManager.IP4Config")]
    interface IIP4Config : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<IP4ConfigProperties> GetAllAsync();
    }

    /// <summary>
    /// Addresses and nameservers in NetworkManager's dictionary form ("address", "prefix").
    /// </summary>
    [Dictionary]
    class IP4ConfigProperties
    {
        /// <summary>
        /// Each entry is a dictionary with "address" and "prefix"; the empty default keeps a reply
        /// without the property from leaving null.
        /// </summary>
        public IDictionary<string, object>[] AddressData = [];
        public string Gateway;
        public IDictionary<string, object>[] NameserverData = [];
    }

    [DBusInterface("org.freedesktop.NetworkManager.IP6Config")]
    interface IIP6Config : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<IP6ConfigProperties> GetAllAsync();
    }

    /// <summary>
    /// The DHCP and device-type interfaces follow the same Get and GetAll pattern; only their
    /// property class differs.
    /// </summary>
    [DBusInterface("org.freedesktop.NetworkManager.DHCP4Config")]
    interface IDHCP4Config : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<DHCP4ConfigProperties> GetAllAsync();
    }

    [DBusInterface("org.freedesktop.NetworkManager.DHCP6Config")]
    interface IDHCP6Config : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<DHCP6ConfigProperties> GetAllAsync();
    }

    [DBusInterface("org.freedesktop.NetworkManager.Device.Wireless")]
    interface IWireless : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<WirelessProperties> GetAllAsync();
    }

    [DBusInterface("org.freedesktop.NetworkManager.AccessPoint")]
    interface IAccessPoint : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<AccessPointProperties> GetAllAsync();
    }

    [DBusInterface("org.freedesktop.NetworkManager.Device.WifiP2P")]
    interface IWifiP2P : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<WifiP2PProperties> GetAllAsync();
    }

    [DBusInterface("org.freedesktop.NetworkManager.Device.Generic")]
    interface IGeneric : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<GenericProperties> GetAllAsync();
    }

    /// <summary>
    /// NetworkManager's view of a modem device, separate from ModemManager's IMMModem for the same
    /// hardware.
    /// </summary>
    [DBusInterface("org.freedesktop.NetworkManager.Device.Modem")]
    interface INMModem : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<ModemProperties> GetAllAsync();
    }
}
