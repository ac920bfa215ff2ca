/*
 * Registers the network device manager. The facade INetworkDeviceManager is the wrapper, which
 * takes the Windows manager (adapters and RAS dial-up) on Windows and the Linux manager
 * (NetworkManager and ModemManager over the system D-Bus) elsewhere, and publishes connection
 * broken and established events through MediatR. The wrapper is also the hosted service that
 * supervises the connection from the start to the stop of the program; only the manager it picks
 * is ever created.
 */
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Windows;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ConnectionBootstrap
    {
        public static IServiceCollection AddNetworkDeviceManager(this IServiceCollection services)
        {
            services.AddSingleton<LinuxNetworkDeviceManager>();
            services.AddSingleton<WindowsNetworkDeviceManager>();
            services.AddSingleton<INetworkDeviceManager, NetworkDeviceManagerWrapper>();
            services.AddHostedService(provider => provider.GetRequiredService<INetworkDeviceManager>());
            return services;
        }
    }
}
