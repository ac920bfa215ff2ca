/*
 * The kiosk's network connection: its devices, modems and interfaces in priority order, the
 * interface in use and its traffic, whether the kiosk is online, and the events when a device
 * comes or goes and the connection is made or lost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.Network;
using Microsoft.Extensions.Hosting;

namespace Galdelin.Kiosk.Modules.Connection.Modules
{
    public interface INetworkDeviceManager : IHostedService, INotifyPropertyChanged
    {
        IEnumerable<INetworkDevice> Devices { get; }

        IEnumerable<IModemNetworkDevice> Modems { get; }

        IEnumerable<INetworkInterfaceWrapper> Interfaces { get; }

        NetworkInterfaceSetting[] CurrentSettings { get; }

        INetworkDevice CurrentInterface { get; }

        ulong CurrentInterfaceTrafficUsage { get; }

        bool IsConnected { get; }

        event EventHandler<DeviceEventArgs> DeviceAdded;

        event EventHandler<DeviceEventArgs> DeviceRemoved;

        event EventHandler ConnectionEstablished;

        event EventHandler ConnectionBroken;

        Task ConnectAsync();

        void Reorder();

        Task<bool> CheckConnectionExists(CancellationToken token, bool setActiveInterface = false);
    }
}
