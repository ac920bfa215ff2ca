/*
 * Carries the network device that became the active interface (null when none is) to the
 * ActiveInterfaceChanged handlers of the network device managers.
 */
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;

namespace Galdelin.Kiosk.Interfaces.Network.Event
{
    public class NetworkInterfaceEventArgs : EventArgs
    {
        public INetworkDevice Interface { get; set; }
    }
}
