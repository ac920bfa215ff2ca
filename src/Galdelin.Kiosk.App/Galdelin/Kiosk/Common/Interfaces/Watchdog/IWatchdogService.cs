/*
 * Declares asynchronous calls that pause the watchdog and read its version string.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Watchdog
{
    public interface IWatchdogService
    {
        Task PauseWatchdogAsync(CancellationToken token = default);
        Task<string> GetVersionAsync(CancellationToken token = default);
    }
}
