/*
 * Declares an async contract for reading the watchdog's version and pausing its monitoring.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces
{
    public interface IWatchdogService
    {
        Task<string?> GetVersionAsync(CancellationToken token = default);

        Task PauseWatchdogAsync(CancellationToken token=default);
    }
}
