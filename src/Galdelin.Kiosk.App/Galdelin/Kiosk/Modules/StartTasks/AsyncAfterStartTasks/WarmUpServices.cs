/*
 * Startup task that resolves the client-service and search contexts from the container before they
 * are first used, then asks the main client-services context to warm up its services. The whole
 * run is synchronous, so the runner waits for it to finish. Any failure is logged and the
 * remaining steps are skipped.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class WarmUpServices : IAsyncAfterStartTask
{
    private readonly ILogger<WarmUpServices> _logger;
    private readonly IServiceProvider        _serviceProvider;

    public WarmUpServices(IServiceProvider serviceProvider, ILogger<WarmUpServices> logger)
    {
        _logger          = logger;
        _serviceProvider = serviceProvider;
    }

    public Task RunTaskAsync(CancellationToken token = default)
    {
        WarmUpServicesInternal(_serviceProvider);
        return Task.CompletedTask;
    }

    public Task StopTaskAsync(CancellationToken token = default) => Task.CompletedTask;

    // Метод для виконання "прогріву" сервісів
    public void WarmUpServicesInternal(IServiceProvider serviceProvider)
    {
        try
        {
            _logger.LogInformation("Починаємо прогрів сервісів...");

            // Попереднє створення екземплярів сервісів для ініціалізації
            var mainServices = serviceProvider.GetRequiredService<IClientServicesContext>();
            // The resolved instances are discarded, because resolving them here is all that
            // matters.
            _ = serviceProvider.GetRequiredService<IMultiplyClientServicesContext>();
            _ = serviceProvider.GetRequiredService<ISearchContext>();
            _ = serviceProvider.GetRequiredService<ICartSearchContext>();

            // Only the main context gets an explicit warm-up call.
            mainServices.WarmUpMainServices();

            _logger.LogInformation("Прогрів сервісів завершено.");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
}
