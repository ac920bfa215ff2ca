/*
 * Coordinates closing the UI with stopping the host through one shared state: 0 idle, 1 UI close
 * requested, 2 stop done or fallback run. InitiateShutdown triggers the UI and starts a timer that
 * runs the fallback only if no stop arrived in time, and because both paths claim state 2
 * atomically the stop and the fallback never both run.
 */
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations
{
    public class AppShutdownCoordinator : IAppShutdownCoordinator
    {
        private readonly ILogger<AppShutdownCoordinator> _logger;
        private int _shutdownState;

        public AppShutdownCoordinator(ILogger<AppShutdownCoordinator> logger)
        {
            _logger = logger;
        }

        public void InitiateShutdown(Action triggerUiAction, Action fallbackAction, TimeSpan delay)
        {
            // Only the first call moves 0 to 1; later calls, or calls made after a stop, do
            // nothing.
            if (Interlocked.CompareExchange(ref _shutdownState, 1, 0) == 0)
            {
                _logger.LogInformation("Ініціювання закриття UI...");

                triggerUiAction();

                _ = Task.Run(async () =>
                {
                    await Task.Delay(delay);

                    // Still 1 after the delay means ExecuteStopAsync never ran, so the fallback
                    // takes the final state.
                    if (Interlocked.CompareExchange(ref _shutdownState, 2, 1) == 1)
                    {
                        _logger.LogWarning("Вікно не закрилося вчасно (зависло). Спрацювала страховка!");
                        try
                        {
                            fallbackAction();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Помилка у страховочному виклику.");
                        }
                    }
                });
            }
        }

        public async Task ExecuteStopAsync(Func<Task> stopAction)
        {
            // Set to 2 unconditionally; a previous 0 or 1 means this call owns the stop, even if
            // InitiateShutdown was never called.
            int previousState = Interlocked.Exchange(ref _shutdownState, 2);

            if (previousState == 2)
            {
                 _logger.LogInformation("Зупинка вже була виконана або спрацювала страховка. Пропускаємо повторний виклик.");
                 return;
            }

            try
            {
                _logger.LogInformation("Штатний виклик зупинки хоста...");
                await stopAction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка під час штатного виклику хост-стопу.");
                // The state stays 2 after a failure, so a repeated call is skipped and the
                // fallback cannot run.
                throw;
            }
        }
    }
}
