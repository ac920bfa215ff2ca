/*
 * NetworkManager's numeric states, types and flags as they travel on D-Bus (all unsigned 32-bit),
 * with the members the connection module names.
 */
namespace Galdelin.Kiosk.Modules.Connection.DBus.Services.NetworkManager
{
    /// <summary>The manager's overall state (property State, signal StateChanged).</summary>
    public enum NMState : uint
    {
        /// <summary>
        /// States go in steps of ten, so a value between them has no name; ConnectedGlobal (70) is
        /// the state with full Internet access.
        /// </summary>
        Unknown = 0,
        Asleep = 10,
        Disconnected = 20,
        Disconnecting = 30,
        Connecting = 40,
        ConnectedLocal = 50,
        ConnectedSite = 60,
        ConnectedGlobal = 70
    }

    /// <summary>The result of CheckConnectivity and the devices' Ip4/Ip6Connectivity.</summary>
    public enum NMConnectivityState : uint
    {
        NmConnectivityUnknown = 0,
        NmConnectivityNone = 1,
        /// <summary>
        /// Portal means a captive portal answered the check in place of the expected reply.
        /// </summary>
        NmConnectivityPortal = 2,
        NmConnectivityLimited = 3,
        NmConnectivityFull = 4
    }

    public enum NMDeviceState : uint
    {
        /// <summary>
        /// Prepare (40) through Secondaries (90) are the steps of activation in order, and
        /// Activated (100) ends them.
        /// </summary>
        Unknown = 0,
        Unmanaged = 10,
        Unavailable = 20,
        Disconnected = 30,
        Prepare = 40,
        Config = 50,
        NeedAuth = 60,
        IpConfig = 70,
        IpCheck = 80,
        Secondaries = 90,
        Activated = 100,
        Deactivating = 110,
        Failed = 120
    }

    public enum NMDeviceStateReason : uint
    {
        /// <summary>
        /// Only these reasons have names; any other number received still casts to the enum and
        /// prints as its number.
        /// </summary>
        None = 0,
        Unknown = 1,
        Removed = 36
    }

    public enum NMDeviceType : uint
    {
        Unknown = 0,
        Ethernet = 1,
        Wifi = 2,
        Wimax = 7,
        Modem = 8,
        Generic = 14
    }

    public enum NMActiveConnectionState : uint
    {
        Unknown = 0,
        Activating = 1,
        Activated = 2,
        Deactivating = 3,
        Deactivated = 4
    }

    [Flags]
    public enum NM80211ApFlags : uint
    {
        None = 0,
        /// <summary>
        /// Privacy set means the access point requires authentication and encryption.
        /// </summary>
        Privacy = 1
    }

    [Flags]
    public enum NM80211ApSecurityFlags : uint
    {
        None = 0
    }

    public enum NM80211Mode : uint
    {
        Unknown = 0,
        Adhoc = 1,
        Infra = 2,
        Ap = 3
    }

    [Flags]
    public enum NMDeviceCapabilities : uint
    {
        None = 0,
        NmSupported = 1,
        CarrierDetect = 2,
        IsSoftware = 4
    }

    [Flags]
    public enum NMDeviceWifiCapabilities : uint
    {
        None = 0
    }

    public enum NMMetered : uint
    {
        /// <summary>
        /// The Guess values are NetworkManager's own estimate when no setting says whether the
        /// connection is metered.
        /// </summary>
        Unknown = 0,
        Yes = 1,
        No = 2,
        GuessYes = 3,
        GuessNo = 4
    }

    [Flags]
    public enum NMDeviceInterfaceFlags : uint
    {
        None = 0,
        Up = 1,
        LowerUp = 2,
        /// <summary>
        /// Carrier sits apart from the link bits: an interface that is up, lower-up and has carrier
        /// reports 1 | 2 | 0x10000 = 0x10003.
        /// </summary>
        Carrier = 0x10000
    }
}
