using System.Threading.Tasks;

namespace Galdelin.Kiosk.Ipc.Interfaces;

/// <summary>
/// Defines the contract for sending commands and requests to the kiosk.
/// </summary>
public interface IKioskCommands
{
    /// <summary>
    /// Gets the version of the kiosk software asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation, containing the version string.</returns>
    Task<string> GetVersionAsync();

    /// <summary>
    /// Restarts the kiosk asynchronously.
    /// </summary>
    /// <param name="restartReason">The optional reason for restarting the kiosk.</param>
    /// <returns>A task that represents the asynchronous operation, containing the restart result.</returns>
    Task<string> RestartAsync(string? restartReason = null);

    /// <summary>
    /// Shuts down the kiosk asynchronously.
    /// </summary>
    /// <param name="shutdownReason">The optional reason for shutting down the kiosk.</param>
    /// <returns>A task that represents the asynchronous operation, containing the shutdown result.</returns>
    Task<string> ShutdownAsync(string? shutdownReason = null);
}
