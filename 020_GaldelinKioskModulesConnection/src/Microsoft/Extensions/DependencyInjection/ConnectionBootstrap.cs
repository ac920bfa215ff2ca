/*
 * Registers the network device manager: one LinuxNetworkDeviceManager (NetworkManager and
 * ModemManager over the system D-Bus) that is both INetworkDeviceManager and the hosted service
 * that supervises the connection from the start to the stop of the program.
 */
using Galdelin.Kiosk.Modules.Connection.Modules;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ConnectionBootstrap
    {
        public static IServiceCollection AddNetworkDeviceManager(this IServiceCollection services)
        {
            services.AddSingleton<LinuxNetworkDeviceManager>();
            services.AddSingleton<INetworkDeviceManager>(provider => provider.GetRequiredService<LinuxNetworkDeviceManager>());
            services.AddHostedService(provider => provider.GetRequiredService<INetworkDeviceManager>());
            return services;
        }
    }
}
