using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Ipc.Interfaces.Clients
{
    /// <summary>
    /// Defines the contract for the watchdog client that communicates with the watchdog service via IPC.
    /// </summary>
    public interface IWatchdogClient
    {
        /// <summary>
        /// Requests the version information from the watchdog service asynchronously.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The version information as a string.</returns>
        Task<string> GetVersionAsync(CancellationToken token = default);
        
        /// <summary>
        /// Requests the watchdog service to pause its operations asynchronously.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The response from the watchdog service.</returns>
        Task<string> PauseWatchdogAsync(CancellationToken token = default);
        
        /// <summary>
        /// Requests the watchdog service to shut down asynchronously.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The response from the watchdog service.</returns>
        Task<string> ShutdownAsync(CancellationToken token = default);
    }
}
