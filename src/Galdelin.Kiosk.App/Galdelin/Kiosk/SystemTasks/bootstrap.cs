/*
 * Registers the kiosk's background system tasks, the connection and settings watchers, and the
 * local MediatR handlers in the DI container. SystemTaskDispatcher and SettingsWatcher are
 * singletons that are also exposed through the startup-task interfaces, so the after-start runner
 * and ISettingsWatcher consumers get the same instance.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.MediatR;
using Galdelin.Kiosk.SystemTasks.SystemTask;
using Galdelin.Kiosk.SystemTasks.Watchers;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.SystemTasks.Watchers.Interfaces;

namespace Galdelin.Kiosk.SystemTasks;

public static class Bootstrap
{
    public static IServiceCollection AddSystemTasks(this IServiceCollection services)
    {
        // Singleton, so every resolution shares one instance and with it the outage start time and
        // the monitoring flags.
        services.AddSingleton<ConnectionBrokenWatcher>();
        // Transient, so each resolution yields a fresh task object and settings applied to one
        // instance are not shared with another.
        services.AddTransient<HibernateSystemTask>();
        services.AddTransient<LowMemorySystemTask>();
        services.AddTransient<RebootOnNoClickTask>();
        services.AddTransient<ScreenTurnOffSystemTask>();
        services.AddTransient<ShutdownSystemTask>();
        services.AddTransient<SuspendSystemTask>();
        services.AddTransient<RebootSystemTask>();

        services.AddSingleton<SystemTaskDispatcher>();
        // A forwarding factory rather than a second type registration, so IAfterStartTask resolves
        // to the existing dispatcher singleton.
        services.AddSingleton<IAfterStartTask>(sp => sp.GetRequiredService<SystemTaskDispatcher>());

        services.AddSingleton<SettingsWatcher>();
        services.AddSingleton<IAsyncAfterStartTask>(sp => sp.GetRequiredService<SettingsWatcher>());
        services.AddSingleton<ISettingsWatcher>(sp => sp.GetRequiredService<SettingsWatcher>());

        // MediatR
        services.AddLocalMediatR(typeof(Bootstrap).Assembly);

        return services;
    }
}
