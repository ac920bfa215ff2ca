using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Ipc.Interfaces.Clients
{
    /// <summary>
    /// Defines the contract for the kiosk client that communicates with the kiosk service via IPC.
    /// </summary>
    public interface IKioskClient
    {
        /// <summary>
        /// Requests the version information from the kiosk service asynchronously.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The version information as a string.</returns>
        Task<string> GetVersionAsync(CancellationToken token = default);
        
        /// <summary>
        /// Requests the kiosk service to restart asynchronously.
        /// </summary>
        /// <param name="restartReason">The reason for the restart.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The response from the kiosk service.</returns>
        Task<string> RestartKioskAsync(string restartReason = null, CancellationToken token = default);
        
        /// <summary>
        /// Requests the kiosk service to shut down asynchronously.
        /// </summary>
        /// <param name="shutdownReason">The reason for the shutdown.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The response from the kiosk service.</returns>
        Task<string> ShutdownKioskAsync(string shutdownReason = null, CancellationToken token = default);
    }
}
