/*
 * Reports on one Windows network adapter, found by matching its description against the system's
 * current adapter list. Every getter reaches the adapter through PhysicalInterface, which looks
 * the adapter up again when needed. Each catch block clears the cached adapter so that the next
 * access triggers that lookup. The gateway falls back to the routes of the provider set by
 * SetDataProvider and then to an address guessed from the adapter's own IP. Wi-Fi quality and the
 * network name come from WifiSignalReader, and a Wi-Fi read also refreshes the name shown in
 * FullName and OperatorName. Connect, disconnect and priority calls only report the current state;
 * they change nothing.
 */
using Galdelin.Kiosk.Modules.Connection.Data.WinData;
using Interfaces.Network;
using Interfaces.Network.Enums;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Devices.WindowsNetworkDevices;

public class LanInterface : INetworkDevice
{
    private static readonly ILogger Logger = Log.ForContext(typeof(LanInterface));

    private IConnectionCommunicator dataProvider;
    private NetworkInterface _networkInterface;
    private NetworkInterfaceType _type;
    /// <summary>
    /// Filled only by GetWifiSignalStrength; it stays null until a read returns a name.
    /// </summary>
    private string _networkName;
    private string _name;

    public LanInterface(NetworkInterface netInterface)
    {
        Name = netInterface.Description;
        // The passed adapter is not kept; a fresh lookup by the same description is used instead,
        // and it is null if no adapter currently matches.
        _networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Description == Name);
        Init(netInterface);
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public string FullName
    {
        get
        {
            try
            {
                // Gives the adapter description, followed by the network name in parentheses when
                // one is known, or just the description when there is none.
                return PhysicalInterface == null ? string.Empty : PhysicalInterface.Description + (string.IsNullOrEmpty(_networkName) ? string.Empty : " (" + _networkName + ")");
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return string.Empty;
        }
    }

    public string NetworkName => _networkName;

    public string SerialNumber
    {
        get
        {
            try
            {
                return PhysicalInterface == null ? string.Empty : PhysicalInterface.Id;
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return string.Empty;
        }
    }

    public string Description
    {
        get
        {
            try
            {
                return PhysicalInterface == null ? string.Empty : string.Format("{0} speed {1}", PhysicalInterface.Name, PhysicalInterface.Speed);
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return string.Empty;
        }
    }

    public string Info => string.Format("{0} [{1}]", Name, Status);

    public string Name { get => _name; private set => _name = value; }

    public bool IsRasInterface => false;

    public NetworkInterface PhysicalInterface
    {
        get
        {
            // Because && binds tighter than ||, a new lookup happens when the cache is empty, or
            // when the adapter is Up but has no DHCP-assigned unicast address. If no adapter
            // matches the lookup, the cache becomes null again.
            if (_networkInterface == null || !_networkInterface.GetIPProperties().UnicastAddresses.Any(x => x.PrefixOrigin == PrefixOrigin.Dhcp) && _networkInterface.OperationalStatus == OperationalStatus.Up)
            {
                // Try to resolve network interface
                _networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Description == Name);
            }

            return _networkInterface;
        }
    }

    public IPAddress UnicastIP
    {
        get
        {
            try
            {
                var networkAdapter = PhysicalInterface;
                if (networkAdapter == null)
                    return null;

                var prop = networkAdapter.GetIPProperties();
                // Only the first IPv4 unicast address is returned; an adapter with only IPv6
                // addresses yields null.
                var ipv4 = prop.UnicastAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 != null)
                    return ipv4.Address;
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return null;
        }
    }

    public string Gateway
    {
        get
        {
            var gatewayValue = string.Empty;
            try
            {
                var networkAdapter = PhysicalInterface;
                if (networkAdapter == null)
                {
                    return string.Empty;
                }

                var prop = networkAdapter.GetIPProperties();
                var gateway = prop.GatewayAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                if (gateway != null)
                    gatewayValue = gateway.Address.ToString();

                if (string.Equals(gatewayValue, IPAddress.Any.ToString()))
                {
                    var route = dataProvider.InitialRoutes.FirstOrDefault(o => o.Interface != null && o.Interface.ToString(CultureInfo.InvariantCulture) == UnicastIP.ToString());
                    if (route != null)
                    {
                        // An on-link route has no separate next hop, so the interface address
                        // itself is returned as the gateway.
                        if (route.IsOnLinkGateway)
                        {
                            return route.Interface;
                        }
                        else
                        {
                            return route.Gateway;
                        }
                    }
                    else
                    {
                        // Legacy of windows network settings get gateway from ip address:
                        var ipParts = UnicastIP.ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        if (ipParts.Length == 4)
                        {
                            gatewayValue = string.Format("{0}.{1}.{2}.1", ipParts[0], ipParts[1], ipParts[2]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return gatewayValue;
        }
    }

    public IEnumerable<IPAddress> DnsAdresses
    {
        get
        {
            try
            {
                // Returns null, not an empty sequence, when no adapter is found or the read fails.
                return PhysicalInterface?.GetIPProperties().DnsAddresses.Select(r => r);
            }
            catch (Exception)
            {
                _networkInterface = null;
            }
            return null;
        }
    }

    public NetworkStatus Status
    {
        get
        {
            try
            {
                if (PhysicalInterface != null)
                {
                    // Only Up and Down are mapped. Every other operational status, a missing
                    // adapter or a failed read ends as DeviceNotSupported.
                    switch (PhysicalInterface.OperationalStatus)
                    {
                        case OperationalStatus.Up:
                            return NetworkStatus.Connected;

                        case OperationalStatus.Down:
                            return NetworkStatus.Disconnected;
                    }
                }
            }
            catch (Exception)
            {
                _networkInterface = null;
            }

            return NetworkStatus.DeviceNotSupported;
        }
    }

    public string Balance => string.Empty;

    public string PhoneNumber => string.Empty;

    /// <summary>
    /// Wired adapters always report 100. A Wi-Fi adapter queries the reader on each access, which
    /// also refreshes _networkName as a side effect.
    /// </summary>
    public uint SignalQuality => _type != NetworkInterfaceType.Wireless80211 ? 100 : (uint)GetWifiSignalStrength(_name);

    public string LocationData => string.Empty;

    internal void SetDataProvider(IConnectionCommunicator provider)
    {
        dataProvider = provider;
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task<bool> ConnectAsync()
    {
        // Nothing is dialled; the method only reports whether the adapter is currently Up.
        return Status == NetworkStatus.Connected;
    }

    public async Task<bool> ReconnectAsync()
    {
        // Returns true only if the disconnect check sees Down and then the connect check sees Up.
        // A false disconnect result skips the second check.
        return await DisconnectAsync() && await ConnectAsync();
    }

    public async Task<bool> DisconnectAsync()
    {
        return Status == NetworkStatus.Disconnected;
    }

    public async Task<bool> SetPriorityAsync(int priority)
    {
        return true;
    }

    public void Uninitialize()
    {
    }

    public bool DeviceIsPresent => PhysicalInterface != null;

    public void OnDisconnected()
    {
    }

    public bool Reset()
    {
        return true;
    }

    public ulong CurrentTrafficUsage
    {
        get
        {
            try
            {
                var networkAdapter = PhysicalInterface;
                if (networkAdapter != null)
                {
                    var statistics = networkAdapter.GetIPv4Statistics();
                    // Adds bytes received and sent from the IPv4 counters since these were last
                    // reset. The total is 0 when there is no adapter or the read fails.
                    return (ulong)(statistics.BytesReceived + statistics.BytesSent);
                }
            }
            catch (Exception ex)
            {
                _networkInterface = null;
                Logger.Error(ex, "{Message}", ex.Message);
            }

            return 0;
        }
    }

    public bool ProvideRealtimeData { get; set; }

    public string Id
    {
        // Reads the adapter through PhysicalInterface, and is empty when no adapter is found.
        get { return PhysicalInterface == null ? string.Empty : PhysicalInterface.Id; }
    }

    NetworkInterfaceType INetworkDevice.Type
    {
        get { return _type; }
    }

    public string OperatorName => _networkName;

    public string EMEI => string.Empty;

    public string IMSI => string.Empty;

    public string Mode => string.Empty;

    public virtual InterfaceType InterfaceType => InterfaceType.Lan;

    public override string ToString()
    {
        return string.Format("{0}:{1}", Name, Status);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((LanInterface)obj);
    }

    protected bool Equals(LanInterface other)
    {
        // Two instances are equal only when they are of the same runtime type, share the same data
        // provider and have the same adapter description.
        return Equals(dataProvider, other.dataProvider) && string.Equals(Name, other.Name);
    }

    public override int GetHashCode()
    {
        // The hash uses only the adapter description, which is consistent with Equals because equal
        // instances have the same description.
        return Name == null ? 0 : Name.GetHashCode();
    }

    public void Dispose()
    {
    }

    #region Private

    /// <summary>
    /// Runs in the constructor after Name is set. The Wi-Fi read is made here so that _networkName
    /// is already filled before the first property access.
    /// </summary>
    private void Init(NetworkInterface networkInterface)
    {
        _type = GetInterfaceType(networkInterface);

        GetWifiSignalStrength(_name);
    }

    public NetworkInterfaceType GetInterfaceType(NetworkInterface networkInterface)
    {
        // Any type other than Wireless80211 is treated as Ethernet, so only Wi-Fi adapters take
        // the signal-reading path.
        if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
            return networkInterface.NetworkInterfaceType;

        return NetworkInterfaceType.Ethernet;
    }

    #endregion

    public int GetWifiSignalStrength(string wlanInterfaceName)
    {
        try
        {
            // The reader is given the adapter description, because _name holds the description set
            // in the constructor.
            var info = WifiSignalReader.GetSignalStrength(wlanInterfaceName);
            _networkName = info.networkName;

            // A missing quality value or any failure of the reader falls back to 100, the same
            // value a wired adapter reports. A failure leaves _networkName unchanged.
            return info.quality ?? 100;
        }
        catch
        {
            return 100;
        }
    }
}
