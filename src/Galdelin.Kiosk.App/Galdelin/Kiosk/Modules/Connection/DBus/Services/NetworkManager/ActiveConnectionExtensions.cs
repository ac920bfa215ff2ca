/*
 * Gives typed async access to the network manager's D-Bus objects by wrapping each named property
 * read or write on a Tmds.DBus proxy (active connections, devices, Wi-Fi, P2P, generic and modem
 * devices, access points, DHCP, IPv6 config and statistics) in one extension method. Each
 * [Dictionary] class mirrors the same property set as a single record whose private fields hold
 * the values, while the matching extension class reads one property at a time. Object references
 * come back as ObjectPath values for the caller to resolve into new proxies, so walking from a
 * device to its access point or IPv6 config is a chain of separate reads. The one method with
 * logic of its own subscribes to state-change signals, then reads the current state, then waits on
 * a semaphore with a fixed timeout, so a connection can be brought to a chosen state without
 * polling.
 */
using System.Reactive.Disposables;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Modules.Connection.DBus.Services.Utility;
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager
{
    /// <summary>
    /// Extensions over the active-connection proxy; every getter is a separate D-Bus property round
    /// trip, so reading several values costs several awaits and the values may come from different
    /// moments.
    /// </summary>
    static class ActiveConnectionExtensions
    {
        /// <summary>
        /// No property is read here: the result rests only on the proxy's ObjectPath passed through
        /// the Exists helper from the imported extension helpers, so it can differ from
        /// IsActivated, which reads State.
        /// </summary>
        public static bool IsEnabled(this IActiveConnection o)
        {
            // This object shows as being active as long as it exists/is being enabled
            return o.ObjectPath.Exists();
        }

        /// <summary>
        /// Checks whether the connection is an active state
        /// </summary>
        /// <returns>true if the connections is active (e.g. its state is NM_ACTIVE_CONNECTION_STATE_ACTIVATED), and false otherwise</returns>
        public static async Task<bool> IsActivated(this IActiveConnection o)
        {
            // One fresh D-Bus read per call; nothing is cached, so two calls in a row can disagree
            // while the connection is changing.
            NMActiveConnectionState state = await o.GetStateAsync();
            // Any state other than Activated, including Activating or Deactivating, yields false.
            return state == NMActiveConnectionState.Activated;
        }
        /// <summary>
        /// Waits until the connection enters a specific state, with a maximum timeout of 15 seconds
        /// </summary>
        /// <returns>task that returns the last known state of the connection, which is the desired state unless the wait timed out</returns>
        public static async Task<NMActiveConnectionState> WaitConnectionState(this IActiveConnection connection, NMActiveConnectionState desiredState, CancellationToken token = default)
        {
            // Shared between the signal handler and the method body: written by each state-change
            // callback and by the initial read, then returned as the last known state.
            NMActiveConnectionState state;
            using SemaphoreSlim activatedEvent = new(0);
            // The watcher is registered before the initial state read, so a change that lands
            // between that read and the wait still releases the semaphore (count starts at 0)
            // instead of being lost.
            var stateWatcher = await connection.WatchStateChangedAsync((stateChanged) =>
            {
                // Item1 of the signal tuple is taken as the new state; the other tuple member is
                // not used.
                state = stateChanged.Item1;
                Console.WriteLine($"New state: {state}");
                // Only a transition into the desired state releases the semaphore; for example,
                // with desiredState Activated, a signal carrying Activating only updates state and
                // the wait keeps running.
                if (stateChanged.Item1 == desiredState)
                {
                    // Every matching signal adds one to the count, and nothing here caps it; a
                    // single WaitAsync consumes only one release.
                    activatedEvent.Release();
                }
            }, (exc) =>
            {
                // Errors from the signal stream are only written to the console; the wait is not
                // ended by them and runs until a release, the timeout or cancellation.
                Console.WriteLine(exc.Message);
            });
            // Disposing the watcher on every exit path ends the subscription; it is disposed
            // before the semaphore, whose using declaration lasts to the end of the method.
            using (stateWatcher)
            {
                // first check if the state is already what we want
                state = await connection.GetStateAsync();
                // Short-circuit when the connection is already in the wanted state, so no signal
                // has to arrive; for example, asking for Activated on an activated connection
                // returns at once.
                if (state == desiredState)
                {
                    // Returns without waiting; the watcher is still disposed by the enclosing
                    // using block.
                    return state;
                }
                // if not, we wait for the event
                bool reached = await activatedEvent.WaitAsync(TimeSpan.FromSeconds(15), token);
                // The caller learns of a timeout only by comparing this value with desiredState;
                // for example, if only Activating arrives within 15 seconds, Activating is
                // returned. A cancelled token makes WaitAsync throw instead of returning.
                return reached ? desiredState : state;
            }

        }

        /// <summary>
        /// Each getter passes the D-Bus property name as a literal, so a misspelt name only shows
        /// up as a failure when the read runs.
        /// </summary>
        public static Task<ObjectPath> GetConnectionAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Connection");
        public static Task<ObjectPath> GetSpecificObjectAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("SpecificObject");
        public static Task<string> GetIdAsync(this IActiveConnection o) => o.GetAsync<string>("Id");
        public static Task<string> GetUuidAsync(this IActiveConnection o) => o.GetAsync<string>("Uuid");
        public static Task<string> GetTypeAsync(this IActiveConnection o) => o.GetAsync<string>("Type");
        /// <summary>
        /// Returns raw object paths; each device still has to be turned into a proxy before its own
        /// properties can be read.
        /// </summary>
        public static Task<ObjectPath[]> GetDevicesAsync(this IActiveConnection o) => o.GetAsync<ObjectPath[]>("Devices");
        /// <summary>
        /// Also used by IsActivated and WaitConnectionState, so those two share its typing of the
        /// State property as NMActiveConnectionState.
        /// </summary>
        public static Task<NMActiveConnectionState> GetStateAsync(this IActiveConnection o) => o.GetAsync<NMActiveConnectionState>("State");
        /// <summary>
        /// StateFlags comes back as a plain uint with no enum applied.
        /// </summary>
        public static Task<uint> GetStateFlagsAsync(this IActiveConnection o) => o.GetAsync<uint>("StateFlags");
        public static Task<bool> GetDefaultAsync(this IActiveConnection o) => o.GetAsync<bool>("Default");
        public static Task<ObjectPath> GetIp4ConfigAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Ip4Config");
        public static Task<ObjectPath> GetDhcp4ConfigAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Dhcp4Config");
        public static Task<bool> GetDefault6Async(this IActiveConnection o) => o.GetAsync<bool>("Default6");
        public static Task<ObjectPath> GetIp6ConfigAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Ip6Config");
        public static Task<ObjectPath> GetDhcp6ConfigAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Dhcp6Config");
        public static Task<bool> GetVpnAsync(this IActiveConnection o) => o.GetAsync<bool>("Vpn");
        /// <summary>
        /// Object path of the related connection, handed back unresolved like the other ObjectPath
        /// getters.
        /// </summary>
        public static Task<ObjectPath> GetMasterAsync(this IActiveConnection o) => o.GetAsync<ObjectPath>("Master");
    }

    /// <summary>
    /// The [Dictionary] attribute lets Tmds.DBus marshal this class to and from a D-Bus dictionary
    /// of named values; here it holds a single entry, the DHCPv4 option map.
    /// </summary>
    [Dictionary]
    class DHCP4ConfigProperties
    {
        /// <summary>
        /// Option names map to loosely typed values, so readers must cast each entry to the type
        /// they expect.
        /// </summary>
        private IDictionary<string, Object> _Options;
        public IDictionary<string, Object> Options
        {
            get
            {
                return _Options;
            }

            set
            {
                _Options = value;
            }
        }
    }

    /// <summary>
    /// Reads the same Options entry one property at a time, for callers that already hold the
    /// DHCPv4 config proxy.
    /// </summary>
    static class DHCP4ConfigExtensions
    {
        /// <summary>
        /// The dictionary is returned as received; a missing option is simply an absent key.
        /// </summary>
        public static Task<IDictionary<string, Object>> GetOptionsAsync(this IDHCP4Config o) => o.GetAsync<IDictionary<string, Object>>("Options");
    }

    /// <summary>
    /// Same shape as the DHCPv4 record, kept as a separate type so each proxy interface has its own
    /// property class.
    /// </summary>
    [Dictionary]
    class DHCP6ConfigProperties
    {
        private IDictionary<string, Object> _Options;
        public IDictionary<string, Object> Options
        {
            get
            {
                return _Options;
            }

            set
            {
                _Options = value;
            }
        }
    }

    /// <summary>
    /// Counterpart of the DHCPv4 getter for the DHCPv6 config proxy.
    /// </summary>
    static class DHCP6ConfigExtensions
    {
        /// <summary>
        /// Values are object-typed, so callers check and cast each one themselves.
        /// </summary>
        public static Task<IDictionary<string, Object>> GetOptionsAsync(this IDHCP6Config o) => o.GetAsync<IDictionary<string, Object>>("Options");
    }

    /// <summary>
    /// Record of traffic counters for one device together with the interval property that sits
    /// beside them.
    /// </summary>
    [Dictionary]
    class StatisticsProperties
    {
        /// <summary>
        /// Unsigned 32-bit milliseconds, so the interval cannot be negative.
        /// </summary>
        private UInt32 _RefreshRateMs;
        public UInt32 RefreshRateMs
        {
            get
            {
                return _RefreshRateMs;
            }

            set
            {
                _RefreshRateMs = value;
            }
        }

        /// <summary>
        /// 64-bit unsigned byte counters, which leave far more room before wrapping than a 32-bit
        /// counter would.
        /// </summary>
        private UInt64 _TxBytes;
        public UInt64 TxBytes
        {
            get
            {
                return _TxBytes;
            }

            set
            {
                _TxBytes = value;
            }
        }

        private UInt64 _RxBytes;
        public UInt64 RxBytes
        {
            get
            {
                return _RxBytes;
            }

            set
            {
                _RxBytes = value;
            }
        }
    }

    /// <summary>
    /// Statistics extensions are the only ones here that both read and write: the two counters are
    /// read-only and only the interval can be set.
    /// </summary>
    static class StatisticsExtensions
    {
        public static Task<UInt32> GetRefreshRateMsAsync(this IStatistics o) => o.GetAsync<UInt32>("RefreshRateMs");
        public static Task<UInt64> GetTxBytesAsync(this IStatistics o) => o.GetAsync<UInt64>("TxBytes");
        public static Task<UInt64> GetRxBytesAsync(this IStatistics o) => o.GetAsync<UInt64>("RxBytes");
        /// <summary>
        /// Writes the interval back to the service; the counters are not touched and are read again
        /// through their own getters.
        /// </summary>
        public static Task SetRefreshRateMsAsync(this IStatistics o, UInt32 val) => o.SetAsync("RefreshRateMs", val);
    }

    /// <summary>
    /// Wi-Fi device record; its field types partly differ from the extension getters below, which
    /// return raw paths and integers.
    /// </summary>
    [Dictionary]
    class WirelessProperties
    {
        private String _HwAddress;
        public String HwAddress
        {
            get
            {
                return _HwAddress;
            }

            set
            {
                _HwAddress = value;
            }
        }

        private String _PermHwAddress;
        public String PermHwAddress
        {
            get
            {
                return _PermHwAddress;
            }

            set
            {
                _PermHwAddress = value;
            }
        }

        private UInt32 _Mode;
        public UInt32 Mode
        {
            get
            {
                return _Mode;
            }

            set
            {
                _Mode = value;
            }
        }

        private UInt32 _Bitrate;
        public UInt32 Bitrate
        {
            get
            {
                return _Bitrate;
            }

            set
            {
                _Bitrate = value;
            }
        }

        /// <summary>
        /// Typed as proxies here, while GetAccessPointsAsync returns ObjectPath[], so code that
        /// reads one property at a time must create the proxies itself.
        /// </summary>
        private IAccessPoint[] _AccessPoints;
        public IAccessPoint[] AccessPoints
        {
            get
            {
                return _AccessPoints;
            }

            set
            {
                _AccessPoints = value;
            }
        }

        /// <summary>
        /// Same difference as AccessPoints: a proxy here, an ObjectPath from
        /// GetActiveAccessPointAsync.
        /// </summary>
        private IAccessPoint _ActiveAccessPoint;
        public IAccessPoint ActiveAccessPoint
        {
            get
            {
                return _ActiveAccessPoint;
            }

            set
            {
                _ActiveAccessPoint = value;
            }
        }

        /// <summary>
        /// An enum here, but GetWirelessCapabilitiesAsync returns UInt32, so callers of the getter
        /// cast it to NMDeviceWifiCapabilities to test flags.
        /// </summary>
        private NMDeviceWifiCapabilities _WirelessCapabilities;
        public NMDeviceWifiCapabilities WirelessCapabilities
        {
            get
            {
                return _WirelessCapabilities;
            }

            set
            {
                _WirelessCapabilities = value;
            }
        }

        /// <summary>
        /// Signed 64-bit, matching GetLastScanAsync; its unit is not set by this code.
        /// </summary>
        private Int64 _LastScan;
        public Int64 LastScan
        {
            get
            {
                return _LastScan;
            }

            set
            {
                _LastScan = value;
            }
        }
    }

    /// <summary>
    /// Per-property readers for the Wi-Fi device interface; none of them write, so the device's
    /// settings cannot be changed through this class.
    /// </summary>
    static class WirelessExtensions
    {
        public static Task<String> GetHwAddressAsync(this IWireless o) => o.GetAsync<String>("HwAddress");
        public static Task<String> GetPermHwAddressAsync(this IWireless o) => o.GetAsync<String>("PermHwAddress");
        public static Task<UInt32> GetModeAsync(this IWireless o) => o.GetAsync<UInt32>("Mode");
        public static Task<UInt32> GetBitrateAsync(this IWireless o) => o.GetAsync<UInt32>("Bitrate");
        /// <summary>
        /// Paths come back in whatever order the service sends; no sorting or filtering is done.
        /// </summary>
        public static Task<ObjectPath[]> GetAccessPointsAsync(this IWireless o) => o.GetAsync<ObjectPath[]>("AccessPoints");
        public static Task<ObjectPath> GetActiveAccessPointAsync(this IWireless o) => o.GetAsync<ObjectPath>("ActiveAccessPoint");
        /// <summary>
        /// Raw integer form of the enum used in WirelessProperties.WirelessCapabilities.
        /// </summary>
        public static Task<UInt32> GetWirelessCapabilitiesAsync(this IWireless o) => o.GetAsync<UInt32>("WirelessCapabilities");
        public static Task<Int64> GetLastScanAsync(this IWireless o) => o.GetAsync<Int64>("LastScan");
    }

    /// <summary>
    /// Generic device record; several properties have getters only, so nothing in this class sets
    /// their fields and they keep their defaults unless filled when the dictionary is unmarshalled.
    /// </summary>
    [Dictionary]
    class DeviceProperties
    {
        /// <summary>
        /// Read-only: no setter writes _Udi anywhere in this class.
        /// </summary>
        private String _Udi;
        public String Udi
        {
            get
            {
                return _Udi;
            }
        }

        /// <summary>
        /// Kept in its raw 32-bit form and converted to an IPAddress only when read.
        /// </summary>
        private UInt32 _Ip4Address;
        public System.Net.IPAddress Ip4Address
        {
            get
            {
                // A raw value of 0 is treated as no address, so the property yields null rather
                // than an address of all zeros.
                if (_Ip4Address != 0)
                {
                    // The unsigned value widens to long for the IPAddress constructor, so the
                    // octet order follows that constructor's reading of the integer.
                    return new System.Net.IPAddress(_Ip4Address);
                }
                else
                {
                    // Callers must handle null whenever the device has no IPv4 address.
                    return null;
                }
            }
        }

        private String _Interface;
        public String Interface
        {
            get
            {
                return _Interface;
            }

            set
            {
                _Interface = value;
            }
        }

        private String _IpInterface;
        public String IpInterface
        {
            get
            {
                return _IpInterface;
            }

            set
            {
                _IpInterface = value;
            }
        }

        private String _Driver;
        public String Driver
        {
            get
            {
                return _Driver;
            }

            set
            {
                _Driver = value;
            }
        }

        private String _DriverVersion;
        public String DriverVersion
        {
            get
            {
                return _DriverVersion;
            }

            set
            {
                _DriverVersion = value;
            }
        }

        private String _FirmwareVersion;
        public String FirmwareVersion
        {
            get
            {
                return _FirmwareVersion;
            }

            set
            {
                _FirmwareVersion = value;
            }
        }

        private NMDeviceCapabilities _Capabilities;
        public NMDeviceCapabilities Capabilities
        {
            get
            {
                return _Capabilities;
            }

            set
            {
                _Capabilities = value;
            }
        }

        private NMDeviceState _State;
        public NMDeviceState State
        {
            get
            {
                return _State;
            }

            set
            {
                _State = value;
            }
        }

        /// <summary>
        /// Pairs the state with a reason, while GetStateReasonAsync returns the same pair as two
        /// plain UInt32 values.
        /// </summary>
        private (NMDeviceState, NMDeviceStateReason) _StateReason;
        public (NMDeviceState, NMDeviceStateReason) StateReason
        {
            get
            {
                return _StateReason;
            }

            set
            {
                _StateReason = value;
            }
        }

        /// <summary>
        /// Getter-only proxy reference; unlike the config properties it is typed as a proxy rather
        /// than a path.
        /// </summary>
        private IActiveConnection _ActiveConnection;
        public IActiveConnection ActiveConnection
        {
            get
            {
                return _ActiveConnection;
            }
        }

        private IIP4Config _Ip4Config;
        public IIP4Config Ip4Config
        {
            get
            {
                return _Ip4Config;
            }
        }

        private Boolean _Managed;
        public Boolean Managed
        {
            get
            {
                return _Managed;
            }
        }

        private Boolean _Autoconnect;
        public Boolean Autoconnect
        {
            get
            {
                return _Autoconnect;
            }
        }

        private Boolean _FirmwareMissing;
        public Boolean FirmwareMissing
        {
            get
            {
                return _FirmwareMissing;
            }
        }

        private Boolean _NmPluginMissing;
        public Boolean NmPluginMissing
        {
            get
            {
                return _NmPluginMissing;
            }
        }

        private NMDeviceType _DeviceType;
        public NMDeviceType DeviceType
        {
            get
            {
                return _DeviceType;
            }
        }

        /// <summary>
        /// Read-only array of connection proxies; GetAvailableConnectionsAsync reads the same
        /// property with the same type.
        /// </summary>
        private INMConnection[] _AvailableConnections;
        public INMConnection[] AvailableConnections
        {
            get
            {
                return _AvailableConnections;
            }
        }

        private String _PhysicalPortId;
        public String PhysicalPortId
        {
            get
            {
                return _PhysicalPortId;
            }

            set
            {
                _PhysicalPortId = value;
            }
        }

        private UInt32 _Mtu;
        public UInt32 Mtu
        {
            get
            {
                return _Mtu;
            }

            set
            {
                _Mtu = value;
            }
        }

        private NMMetered _Metered;
        public NMMetered Metered
        {
            get
            {
                return _Metered;
            }

            set
            {
                _Metered = value;
            }
        }

        /// <summary>
        /// Each neighbour is a loose name-to-value dictionary; no entry is parsed here.
        /// </summary>
        private IDictionary<string, Object>[] _LldpNeighbors;
        public IDictionary<string, Object>[] LldpNeighbors
        {
            get
            {
                return _LldpNeighbors;
            }

            set
            {
                _LldpNeighbors = value;
            }
        }

        private Boolean _Real;
        public Boolean Real
        {
            get
            {
                return _Real;
            }

            set
            {
                _Real = value;
            }
        }

        private NMConnectivityState _Ip4Connectivity;
        public NMConnectivityState Ip4Connectivity
        {
            get
            {
                return _Ip4Connectivity;
            }

            set
            {
                _Ip4Connectivity = value;
            }
        }

        private NMConnectivityState _Ip6Connectivity;
        public NMConnectivityState Ip6Connectivity
        {
            get
            {
                return _Ip6Connectivity;
            }

            set
            {
                _Ip6Connectivity = value;
            }
        }

        private NMDeviceInterfaceFlags _InterfaceFlags;
        public NMDeviceInterfaceFlags InterfaceFlags
        {
            get
            {
                return _InterfaceFlags;
            }

            set
            {
                _InterfaceFlags = value;
            }
        }

        private String _HwAddress;
        public String HwAddress
        {
            get
            {
                return _HwAddress;
            }

            set
            {
                _HwAddress = value;
            }
        }
    }

    /// <summary>
    /// Per-property access to the device interface, including the only two writable device settings
    /// and one synchronous read.
    /// </summary>
    static class DeviceExtensions
    {
        public static Task<String> GetUdiAsync(this INMDevice o) => o.GetAsync<String>("Udi");
        public static Task<String> GetInterfaceAsync(this INMDevice o) => o.GetAsync<String>("Interface");
        public static Task<String> GetIpInterfaceAsync(this INMDevice o) => o.GetAsync<String>("IpInterface");
        public static Task<String> GetDriverAsync(this INMDevice o) => o.GetAsync<String>("Driver");
        public static Task<String> GetDriverVersionAsync(this INMDevice o) => o.GetAsync<String>("DriverVersion");
        public static Task<String> GetFirmwareVersionAsync(this INMDevice o) => o.GetAsync<String>("FirmwareVersion");
        public static Task<UInt32> GetCapabilitiesAsync(this INMDevice o) => o.GetAsync<UInt32>("Capabilities");
        /// <summary>
        /// Raw integer form of the address; the null-for-zero rule lives only in
        /// DeviceProperties.Ip4Address, so callers of this getter see 0 instead.
        /// </summary>
        public static Task<UInt32> GetIp4AddressAsync(this INMDevice o) => o.GetAsync<UInt32>("Ip4Address");
        public static Task<NMDeviceState> GetStateAsync(this INMDevice o) => o.GetAsync<NMDeviceState>("State");
        /// <summary>
        /// Same read as GetStateAsync, finished through RunSync so code that cannot await gets the
        /// state as a plain value.
        /// </summary>
        public static NMDeviceState GetState(this INMDevice o) => o.GetAsync<NMDeviceState>("State").RunSync();
        /// <summary>
        /// Both members are plain UInt32s; casting them to NMDeviceState and NMDeviceStateReason is
        /// left to the caller.
        /// </summary>
        public static Task<(UInt32, UInt32)> GetStateReasonAsync(this INMDevice o) => o.GetAsync<(UInt32, UInt32)>("StateReason");
        /// <summary>
        /// Resolves straight to a proxy, so the caller can chain into the
        /// ActiveConnectionExtensions methods such as WaitConnectionState.
        /// </summary>
        public static Task<IActiveConnection> GetActiveConnectionAsync(this INMDevice o) => o.GetAsync<IActiveConnection>("ActiveConnection");
        public static Task<ObjectPath> GetIp4ConfigAsync(this INMDevice o) => o.GetAsync<ObjectPath>("Ip4Config");
        public static Task<ObjectPath> GetDhcp4ConfigAsync(this INMDevice o) => o.GetAsync<ObjectPath>("Dhcp4Config");
        public static Task<ObjectPath> GetIp6ConfigAsync(this INMDevice o) => o.GetAsync<ObjectPath>("Ip6Config");
        public static Task<ObjectPath> GetDhcp6ConfigAsync(this INMDevice o) => o.GetAsync<ObjectPath>("Dhcp6Config");
        public static Task<Boolean> GetManagedAsync(this INMDevice o) => o.GetAsync<Boolean>("Managed");
        public static Task<Boolean> GetAutoconnectAsync(this INMDevice o) => o.GetAsync<Boolean>("Autoconnect");
        public static Task<Boolean> GetFirmwareMissingAsync(this INMDevice o) => o.GetAsync<Boolean>("FirmwareMissing");
        public static Task<Boolean> GetNmPluginMissingAsync(this INMDevice o) => o.GetAsync<Boolean>("NmPluginMissing");
        public static Task<NMDeviceType> GetDeviceTypeAsync(this INMDevice o) => o.GetAsync<NMDeviceType>("DeviceType");
        /// <summary>
        /// Returns connection proxies directly, like GetActiveConnectionAsync.
        /// </summary>
        public static Task<INMConnection[]> GetAvailableConnectionsAsync(this INMDevice o) => o.GetAsync<INMConnection[]>("AvailableConnections");
        public static Task<String> GetPhysicalPortIdAsync(this INMDevice o) => o.GetAsync<String>("PhysicalPortId");
        public static Task<UInt32> GetMtuAsync(this INMDevice o) => o.GetAsync<UInt32>("Mtu");
        /// <summary>
        /// Raw integer form of NMMetered; callers cast it to compare against enum values.
        /// </summary>
        public static Task<UInt32> GetMeteredAsync(this INMDevice o) => o.GetAsync<UInt32>("Metered");
        public static Task<IDictionary<string, Object>[]> GetLldpNeighborsAsync(this INMDevice o) => o.GetAsync<IDictionary<string, Object>[]>("LldpNeighbors");
        public static Task<Boolean> GetRealAsync(this INMDevice o) => o.GetAsync<Boolean>("Real");
        public static Task<UInt32> GetIp4ConnectivityAsync(this INMDevice o) => o.GetAsync<UInt32>("Ip4Connectivity");
        public static Task<UInt32> GetIp6ConnectivityAsync(this INMDevice o) => o.GetAsync<UInt32>("Ip6Connectivity");
        public static Task<UInt32> GetInterfaceFlagsAsync(this INMDevice o) => o.GetAsync<UInt32>("InterfaceFlags");

        /// <summary>
        /// Writes go straight to the service; nothing here checks afterwards that the new value
        /// took effect.
        /// </summary>
        public static Task SetManagedAsync(this INMDevice o, Boolean val) => o.SetAsync("Managed", val);
        public static Task SetAutoconnectAsync(this INMDevice o, Boolean val) => o.SetAsync("Autoconnect", val);
    }

    /// <summary>
    /// Wi-Fi peer-to-peer device record holding its hardware address and peer list.
    /// </summary>
    [Dictionary]
    class WifiP2PProperties
    {
        private String _HwAddress;
        public String HwAddress
        {
            get
            {
                return _HwAddress;
            }

            set
            {
                _HwAddress = value;
            }
        }

        /// <summary>
        /// Peers are kept as raw object paths, not proxies.
        /// </summary>
        private ObjectPath[] _Peers;
        public ObjectPath[] Peers
        {
            get
            {
                return _Peers;
            }

            set
            {
                _Peers = value;
            }
        }
    }

    static class WifiP2PExtensions
    {
        public static Task<String> GetHwAddressAsync(this IWifiP2P o) => o.GetAsync<String>("HwAddress");
        public static Task<ObjectPath[]> GetPeersAsync(this IWifiP2P o) => o.GetAsync<ObjectPath[]>("Peers");
    }

    /// <summary>
    /// Record for devices of the generic kind: a hardware address plus a descriptive type string.
    /// </summary>
    [Dictionary]
    class GenericProperties
    {
        private String _HwAddress;
        public String HwAddress
        {
            get
            {
                return _HwAddress;
            }

            set
            {
                _HwAddress = value;
            }
        }

        private String _TypeDescription;
        public String TypeDescription
        {
            get
            {
                return _TypeDescription;
            }

            set
            {
                _TypeDescription = value;
            }
        }
    }

    static class GenericExtensions
    {
        public static Task<String> GetHwAddressAsync(this IGeneric o) => o.GetAsync<String>("HwAddress");
        public static Task<String> GetTypeDescriptionAsync(this IGeneric o) => o.GetAsync<String>("TypeDescription");
    }

    /// <summary>
    /// Modem record; both capability fields are plain UInt32 with no enum applied, so flag tests
    /// are left to callers.
    /// </summary>
    [Dictionary]
    class ModemProperties
    {
        private UInt32 _ModemCapabilities;
        public UInt32 ModemCapabilities
        {
            get
            {
                return _ModemCapabilities;
            }

            set
            {
                _ModemCapabilities = value;
            }
        }

        private UInt32 _CurrentCapabilities;
        public UInt32 CurrentCapabilities
        {
            get
            {
                return _CurrentCapabilities;
            }

            set
            {
                _CurrentCapabilities = value;
            }
        }

        private String _DeviceId;
        public String DeviceId
        {
            get
            {
                return _DeviceId;
            }

            set
            {
                _DeviceId = value;
            }
        }

        private String _OperatorCode;
        public String OperatorCode
        {
            get
            {
                return _OperatorCode;
            }

            set
            {
                _OperatorCode = value;
            }
        }

        private String _Apn;
        public String Apn
        {
            get
            {
                return _Apn;
            }

            set
            {
                _Apn = value;
            }
        }
    }

    /// <summary>
    /// One read per property on the modem proxy; none of them write.
    /// </summary>
    static class ModemExtensions
    {
        public static Task<UInt32> GetModemCapabilitiesAsync(this INMModem o) => o.GetAsync<UInt32>("ModemCapabilities");
        public static Task<UInt32> GetCurrentCapabilitiesAsync(this INMModem o) => o.GetAsync<UInt32>("CurrentCapabilities");
        public static Task<String> GetDeviceIdAsync(this INMModem o) => o.GetAsync<String>("DeviceId");
        public static Task<String> GetOperatorCodeAsync(this INMModem o) => o.GetAsync<String>("OperatorCode");
        public static Task<String> GetApnAsync(this INMModem o) => o.GetAsync<String>("Apn");
    }

    /// <summary>
    /// Access-point record; Ssid is exposed only as a decoded string, so its raw bytes cannot be
    /// read back through this class.
    /// </summary>
    [Dictionary]
    class AccessPointProperties
    {
        private NM80211ApFlags _Flags;
        public NM80211ApFlags Flags
        {
            get
            {
                return _Flags;
            }

            set
            {
                _Flags = value;
            }
        }

        private NM80211ApSecurityFlags _WpaFlags;
        public NM80211ApSecurityFlags WpaFlags
        {
            get
            {
                return _WpaFlags;
            }

            set
            {
                _WpaFlags = value;
            }
        }

        private NM80211ApSecurityFlags _RsnFlags;
        public NM80211ApSecurityFlags RsnFlags
        {
            get
            {
                return _RsnFlags;
            }

            set
            {
                _RsnFlags = value;
            }
        }

        /// <summary>
        /// Stored as the raw bytes received and decoded on every read of Ssid.
        /// </summary>
        private Byte[] _Ssid;
        public String Ssid
        {
            get
            {
                // Decoded as UTF-8, so bytes that are not valid UTF-8 come out as replacement
                // characters; if _Ssid was never filled, GetString is handed null and throws.
                return System.Text.Encoding.UTF8.GetString(_Ssid);
            }
        }

        private UInt32 _Frequency;
        public UInt32 Frequency
        {
            get
            {
                return _Frequency;
            }

            set
            {
                _Frequency = value;
            }
        }

        private String _HwAddress;
        public String HwAddress
        {
            get
            {
                return _HwAddress;
            }

            set
            {
                _HwAddress = value;
            }
        }

        private NM80211Mode _Mode;
        public NM80211Mode Mode
        {
            get
            {
                return _Mode;
            }

            set
            {
                _Mode = value;
            }
        }

        private UInt32 _MaxBitrate;
        public UInt32 MaxBitrate
        {
            get
            {
                return _MaxBitrate;
            }

            set
            {
                _MaxBitrate = value;
            }
        }

        /// <summary>
        /// A single byte, so the value is limited to 0 through 255.
        /// </summary>
        private Byte _Strength;
        public Byte Strength
        {
            get
            {
                return _Strength;
            }

            set
            {
                _Strength = value;
            }
        }

        private Int32 _LastSeen;
        public Int32 LastSeen
        {
            get
            {
                return _LastSeen;
            }

            set
            {
                _LastSeen = value;
            }
        }
    }

    /// <summary>
    /// Per-property readers for an access point; the three flag getters return UInt32 where
    /// AccessPointProperties uses enums.
    /// </summary>
    static class AccessPointExtensions
    {
        public static Task<UInt32> GetFlagsAsync(this IAccessPoint o) => o.GetAsync<UInt32>("Flags");
        public static Task<UInt32> GetWpaFlagsAsync(this IAccessPoint o) => o.GetAsync<UInt32>("WpaFlags");
        public static Task<UInt32> GetRsnFlagsAsync(this IAccessPoint o) => o.GetAsync<UInt32>("RsnFlags");
        /// <summary>
        /// Returns the raw SSID bytes with no decoding, unlike AccessPointProperties.Ssid.
        /// </summary>
        public static Task<Byte[]> GetSsidAsync(this IAccessPoint o) => o.GetAsync<Byte[]>("Ssid");
        public static Task<UInt32> GetFrequencyAsync(this IAccessPoint o) => o.GetAsync<UInt32>("Frequency");
        public static Task<String> GetHwAddressAsync(this IAccessPoint o) => o.GetAsync<String>("HwAddress");
        public static Task<UInt32> GetModeAsync(this IAccessPoint o) => o.GetAsync<UInt32>("Mode");
        public static Task<UInt32> GetMaxBitrateAsync(this IAccessPoint o) => o.GetAsync<UInt32>("MaxBitrate");
        /// <summary>
        /// Same single-byte range as AccessPointProperties.Strength.
        /// </summary>
        public static Task<Byte> GetStrengthAsync(this IAccessPoint o) => o.GetAsync<Byte>("Strength");
        /// <summary>
        /// Signed 32-bit, the same type as AccessPointProperties.LastSeen.
        /// </summary>
        public static Task<Int32> GetLastSeenAsync(this IAccessPoint o) => o.GetAsync<Int32>("LastSeen");
    }

    /// <summary>
    /// IPv6 configuration record, carrying both tuple-array and dictionary-array forms of addresses
    /// and routes.
    /// </summary>
    [Dictionary]
    class IP6ConfigProperties
    {
        /// <summary>
        /// Each tuple member is left unnamed, and nothing here gives its meaning; AddressData
        /// carries the dictionary form of the same property set.
        /// </summary>
        private (Byte[], UInt32, Byte[])[] _Addresses;
        public (Byte[], UInt32, Byte[])[] Addresses
        {
            get
            {
                return _Addresses;
            }

            set
            {
                _Addresses = value;
            }
        }

        private IDictionary<string, Object>[] _AddressData;
        public IDictionary<string, Object>[] AddressData
        {
            get
            {
                return _AddressData;
            }

            set
            {
                _AddressData = value;
            }
        }

        private String _Gateway;
        public String Gateway
        {
            get
            {
                return _Gateway;
            }

            set
            {
                _Gateway = value;
            }
        }

        /// <summary>
        /// Four unnamed members per route; RouteData is the dictionary form of the route list.
        /// </summary>
        private (Byte[], UInt32, Byte[], UInt32)[] _Routes;
        public (Byte[], UInt32, Byte[], UInt32)[] Routes
        {
            get
            {
                return _Routes;
            }

            set
            {
                _Routes = value;
            }
        }

        private IDictionary<string, Object>[] _RouteData;
        public IDictionary<string, Object>[] RouteData
        {
            get
            {
                return _RouteData;
            }

            set
            {
                _RouteData = value;
            }
        }

        /// <summary>
        /// Each nameserver is a raw byte array, left undecoded.
        /// </summary>
        private Byte[][] _Nameservers;
        public Byte[][] Nameservers
        {
            get
            {
                return _Nameservers;
            }

            set
            {
                _Nameservers = value;
            }
        }

        private String[] _Domains;
        public String[] Domains
        {
            get
            {
                return _Domains;
            }

            set
            {
                _Domains = value;
            }
        }

        private String[] _Searches;
        public String[] Searches
        {
            get
            {
                return _Searches;
            }

            set
            {
                _Searches = value;
            }
        }

        private String[] _DnsOptions;
        public String[] DnsOptions
        {
            get
            {
                return _DnsOptions;
            }

            set
            {
                _DnsOptions = value;
            }
        }

        private Int32 _DnsPriority;
        public Int32 DnsPriority
        {
            get
            {
                return _DnsPriority;
            }

            set
            {
                _DnsPriority = value;
            }
        }
    }

    /// <summary>
    /// One read per IPv6 configuration property, with no conversion of bytes or tuples.
    /// </summary>
    static class IP6ConfigExtensions
    {
        /// <summary>
        /// Tuple arrays are returned exactly as received; callers index the members by position.
        /// </summary>
        public static Task<(Byte[], UInt32, Byte[])[]> GetAddressesAsync(this IIP6Config o) => o.GetAsync<(Byte[], UInt32, Byte[])[]>("Addresses");
        public static Task<IDictionary<string, Object>[]> GetAddressDataAsync(this IIP6Config o) => o.GetAsync<IDictionary<string, Object>[]>("AddressData");
        public static Task<String> GetGatewayAsync(this IIP6Config o) => o.GetAsync<String>("Gateway");
        public static Task<(Byte[], UInt32, Byte[], UInt32)[]> GetRoutesAsync(this IIP6Config o) => o.GetAsync<(Byte[], UInt32, Byte[], UInt32)[]>("Routes");
        public static Task<IDictionary<string, Object>[]> GetRouteDataAsync(this IIP6Config o) => o.GetAsync<IDictionary<string, Object>[]>("RouteData");
        /// <summary>
        /// Byte arrays come back undecoded; turning them into IPAddress values is left to the
        /// caller.
        /// </summary>
        public static Task<Byte[][]> GetNameserversAsync(this IIP6Config o) => o.GetAsync<Byte[][]>("Nameservers");
        public static Task<String[]> GetDomainsAsync(this IIP6Config o) => o.GetAsync<String[]>("Domains");
        public static Task<String[]> GetSearchesAsync(this IIP6Config o) => o.GetAsync<String[]>("Searches");
        public static Task<String[]> GetDnsOptionsAsync(this IIP6Config o) => o.GetAsync<String[]>("DnsOptions");
        public static Task<Int32> GetDnsPriorityAsync(this IIP6Config o) => o.GetAsync<Int32>("DnsPriority");
    }
}
