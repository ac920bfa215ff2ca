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
        Enabling,
        Disabling,
        Disabled,
        Active,
        Online,
        Error,
        Initialized,
        DeviceNotSupported,
        WaitingForConnection,
        // A status the service menu's network tile shows like Connected (039 NetworkDevice)
        Wireless,

        // Other names 020 uses for a connection that is up: a Linux device writes Enabled when it is
        // activated and the Linux manager writes Established when NetworkManager is connected,
        // while the manager looks for an Established device and the modem for a Connected one.
        Established = Connected,
        Enabled = Connected
    }
}
