/*
 * Chooses the Windows or Linux network device manager from the service provider once, at
 * construction, and passes every property, call and event on to it. Device added and removed
 * events are raised again unchanged, with the inner sender. Connection established and broken
 * events are first published through MediatR as timestamped notifications and then raised again.
 * After Dispose the wrapper no longer raises or publishes anything for the inner manager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Modules.Connection.Modules.Windows;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.Network;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

#nullable disable

namespace Galdelin.Kiosk.Modules.Connection.Modules
{
    public class NetworkDeviceManagerWrapper : INetworkDeviceManager
    {
        /// <summary>
        /// Set once in the constructor and never replaced; every member delegates to it.
        /// </summary>
        private readonly INetworkDeviceManager _networkDeviceManager;
        private readonly IMediator _mediator;


        /// <summary>
        /// When the inner manager is null, these getters fall back to an empty list here, false for
        /// IsConnected, null for the current interface and 0 bytes of traffic.
        /// </summary>
        public IEnumerable<INetworkDevice> Devices => _networkDeviceManager?.Devices ?? new List<INetworkDevice>();

        public bool IsConnected => _networkDeviceManager?.IsConnected ?? false;
        public INetworkDevice CurrentInterface => _networkDeviceManager?.CurrentInterface ?? null;
        public ulong CurrentInterfaceTrafficUsage => _networkDeviceManager?.CurrentInterfaceTrafficUsage ?? 0;

        /// <summary>
        /// Unlike Devices, these three members have no fallback and yield null when the inner
        /// manager is null.
        /// </summary>
        public IEnumerable<INetworkInterfaceWrapper> Interfaces => _networkDeviceManager?.Interfaces;

        public IEnumerable<IModemNetworkDevice> Modems => _networkDeviceManager?.Modems;

        public NetworkInterfaceSetting[] CurrentSettings => _networkDeviceManager?.CurrentSettings;


        public event EventHandler<DeviceEventArgs> DeviceAdded;

        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public event EventHandler ConnectionEstablished;

        public event EventHandler ConnectionBroken;

        public NetworkDeviceManagerWrapper(IServiceProvider serviceProvider, IMediator mediator)
        {
            _mediator = mediator;
            
            // The platform is checked at runtime, so any platform other than Windows, macOS
            // included, gets the Linux manager. GetRequiredService throws if the chosen concrete
            // type is not registered.
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _networkDeviceManager = serviceProvider.GetRequiredService<WindowsNetworkDeviceManager>();
            }
            else
            {
                _networkDeviceManager = serviceProvider.GetRequiredService<LinuxNetworkDeviceManager>();
            }

            // These subscriptions hold this wrapper in the inner manager's event lists until
            // Dispose removes exactly these four handlers.
            _networkDeviceManager.DeviceAdded += OnDeviceAdded;
            _networkDeviceManager.DeviceRemoved += OnDeviceRemoved;
            _networkDeviceManager.ConnectionEstablished += OnConnectionEstablished;
            _networkDeviceManager.ConnectionBroken += OnConnectionBroken;
        }



        public Task ConnectAsync()
        {
            return _networkDeviceManager?.ConnectAsync();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            return _networkDeviceManager?.StartAsync(cancellationToken);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return _networkDeviceManager?.StopAsync(cancellationToken);
        }
        /// <summary>
        /// Only unsubscribes; the inner manager itself is neither disposed nor stopped here.
        /// </summary>
        public void Dispose()
        {
            _networkDeviceManager.DeviceAdded -= OnDeviceAdded;
            _networkDeviceManager.DeviceRemoved -= OnDeviceRemoved;
            _networkDeviceManager.ConnectionEstablished -= OnConnectionEstablished;
            _networkDeviceManager.ConnectionBroken -= OnConnectionBroken;
        }

        /// <summary>
        /// PropertyChanged for Interfaces is raised only after the inner reorder has returned, so
        /// listeners read the new order.
        /// </summary>
        public void Reorder()
        {
            _networkDeviceManager.Reorder();
            NotifyPropertyChanged("Interfaces");
        }

        /// <summary>
        /// A null inner manager gives a completed false result rather than a null task.
        /// </summary>
        public Task<bool> CheckConnectionExists(CancellationToken token, bool setActiveInterface = false)
        {
            return _networkDeviceManager?.CheckConnectionExists(token, setActiveInterface) ?? Task.FromResult(false);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The inner sender is passed on, so handlers see the platform manager rather than this
        /// wrapper as the source.
        /// </summary>
        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            DeviceAdded?.Invoke(sender, e);
        }

        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            DeviceRemoved?.Invoke(sender, e);
        }

        private void OnConnectionBroken(object sender, EventArgs e)
        {
            // The ConnectionBrokenEvent, stamped with local time, is published through RunSync
            // before the wrapper's own event is raised, so the application-wide notification comes
            // first.
            _mediator.Publish(new ConnectionBrokenEvent(DateTime.Now)).RunSync();
            ConnectionBroken?.Invoke(sender, e);
        }

        private void OnConnectionEstablished(object sender, EventArgs e)
        {
            // Same order as for a broken connection: publish a ConnectionEstablishedEvent with
            // local time, then raise the event with the inner sender.
            _mediator.Publish(new ConnectionEstablishedEvent(DateTime.Now)).RunSync();
            ConnectionEstablished?.Invoke(sender, e);
        }

    }
}
