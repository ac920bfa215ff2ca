/*
 * Carries a network device and its interface type, read once at construction, to event handlers.
 */
using System;
using System.Net.NetworkInformation;

namespace Galdelin.Kiosk.Modules.Connection.Modules
{
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only this assembly creates these arguments.
        /// </summary>
        internal DeviceEventArgs(Devices.INetworkDevice device)
        {
            this.Device = device;
            this.DeviceType = device.Type;
        }

        public Devices.INetworkDevice Device { get; }
        public NetworkInterfaceType DeviceType { get; }
    }
}
