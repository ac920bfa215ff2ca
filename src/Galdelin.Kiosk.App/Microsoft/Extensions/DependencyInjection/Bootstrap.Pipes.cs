/*
 * Extension methods that each register one side of the pipe link: a singleton client for the other
 * process plus that side's hosted service, returning the collection for chaining.
 */
using Galdelin.Kiosk.Ipc.Implementations;
using Galdelin.Kiosk.Ipc.Implementations.Clients;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Bootstrap
{
    /// <summary>
    /// Watchdog side: registers the client that talks to the kiosk.
    /// </summary>
    public static IServiceCollection AddWatchdogPipes(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddSingleton<IKioskClient, KioskClient>();
        services.AddHostedService<WatchdogIpcHostedService>();

        return services;
    }
    /// <summary>
    /// Kiosk side: registers the client that talks to the watchdog.
    /// </summary>
    public static IServiceCollection AddKioskPipes(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddSingleton<IWatchdogClient, WatchdogClient>();
        services.AddHostedService<KioskIpcHostedService>();

        return services;
    }
}
