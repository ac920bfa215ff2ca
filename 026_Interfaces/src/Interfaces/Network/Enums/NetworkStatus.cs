/*
 * Network link state. Unknown is 0 and the default, and the values follow declaration order, so
 * Disconnected is 4 and Connected is 7.
 */
namespace Interfaces.Network.Enums
{
    public enum NetworkStatus
    {
        Unknown,
        // Internal status
        Invalid,                    // connection settings are not valid
        PortError,                  // network port is in error state
        ConnectionError,            // last connection attempt failed
        // Real status
        Disconnected,
        Disconnecting,
        Connecting,
        Connected,
        // States the network device managers report (020)
        None,
        Establishing,
        Established,
        Enabling,
        Enabled,
        Disabling,
        Disabled,
        Active,
        Online,
        Error,
        Initialized,
        DeviceNotSupported,
        WaitingForConnection
    }
}
