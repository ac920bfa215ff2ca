/*
 * Registers the startup pipeline with the DI container: a hardware check hosted service, two
 * runners that are each both a singleton and a hosted service, one synchronous after-start task
 * and a set of async after-start tasks. The host starts hosted services in registration order, so
 * the hardware check is started before either runner.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.StartTasks.AfterHostStart;
using Galdelin.Kiosk.Modules.StartTasks.AfterStart;
using Galdelin.Kiosk.Modules.StartTasks.AfterStartTasks;
using Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;
using Galdelin.Kiosk.Modules.StartTasks.HostedServices;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Modules.StartTasks;

public static partial class Bootstrap
{
    public static IServiceCollection AddStartTasks(this IServiceCollection services)
    {
        services.AddHostedService<HardwareCheckService>();

        services.AddSingleton<AfterStartRunner>();
        // The factory hands back the singleton registered above, so the host runs the same
        // instance other services can inject; a plain AddHostedService<AfterStartRunner>() would
        // create a separate second instance.
        services.AddHostedService<AfterStartRunner>(sp => sp.GetRequiredService<AfterStartRunner>());

        services.AddSingleton<AfterHostStartRunner>();
        services.AddHostedService<AfterHostStartRunner>(sp => sp.GetRequiredService<AfterHostStartRunner>());


        services.AddSingleton<IAfterStartTask, CultureConfigurator>();

        //AsyncTasks
        services.AddSingleton<IAsyncAfterStartTask, SetDisplayResolution>();
        services.AddSingleton<IAsyncAfterStartTask, MediatorInitPublishTask>();
        services.AddSingleton<IAsyncAfterStartTask, CleanLogFiles>();
        services.AddSingleton<IAsyncAfterStartTask, CleanDbTask>();
        services.AddSingleton<IAsyncAfterStartTask, ValidateContentTask>();
        services.AddSingleton<IAsyncAfterStartTask, WarmUpServices>();
        services.AddSingleton<IAsyncAfterStartTask, SendEventLogs>();
        services.AddSingleton<IAsyncAfterStartTask, IdentifyDisplaysTask>();
        services.AddSingleton<IAsyncAfterStartTask, SetSwapFileTask>();
        services.AddSingleton<IAsyncAfterStartTask, ConfigureSystemEnvironmentTask>();

        
        // Resolving IEnumerable<IAsyncAfterStartTask> yields these tasks in the order they are
        // registered here.
        services.AddSingleton<IAsyncAfterStartTask, ScriptInstallerTask>();

        return services;
    }
}
