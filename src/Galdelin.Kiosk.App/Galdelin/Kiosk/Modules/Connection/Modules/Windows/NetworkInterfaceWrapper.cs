/*
 * Wraps a network device with a priority and a connection flag so interfaces can be sorted and
 * switched; connecting and disconnecting are passed on to the device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.Network;

namespace Galdelin.Kiosk.Modules.Connection.Modules.Windows
{
    sealed class NetworkInterfaceWrapper : INetworkInterfaceWrapper
    {
        public NetworkInterfaceWrapper(INetworkDevice netInterface) => Interface = netInterface;
        public INetworkDevice Interface { get; private set; }
        public int Priority { get; set; }
        public bool IsConnected { get; set; }

        public Task<bool> DisconnectAsync(CancellationToken token)
        {
            // The flag is cleared before the device disconnect starts, whatever its result.
            IsConnected = false;
            return Interface.DisconnectAsync();
        }

        public Task<bool> ConnectAsync(CancellationToken token) => Interface.ConnectAsync();

        /// <summary>
        /// Sorts ascending by Priority: comparing priority 1 with 3 gives a negative value, so 1
        /// sorts first.
        /// </summary>
        public int CompareTo(INetworkInterfaceWrapper other) => Priority.CompareTo(other.Priority);

        public ulong TrafficUsage => Interface.CurrentTrafficUsage;

        public override string ToString()
        {
            return $"{Interface}, Priority: {Priority}, Connected: {IsConnected}";
        }
    }
}
