using System.Threading.Tasks;

namespace Galdelin.Kiosk.Ipc.Interfaces;

/// <summary>
/// Defines the contract for sending commands and requests to the watchdog.
/// </summary>
public interface IWatchdogCommands
{
    /// <summary>
    /// Gets the version of the watchdog software asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation, containing the version string.</returns>
    Task<string> GetVersionAsync();

    /// <summary>
    /// Pauses the watchdog monitoring operations asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation, containing the pause result.</returns>
    Task<string> PauseWatchdogAsync();

    /// <summary>
    /// Gets the current status of the watchdog asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation, containing the status string.</returns>
    Task<string> GetStatusAsync();

    /// <summary>
    /// Shuts down the watchdog asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation, containing the shutdown result.</returns>
    Task<string> ShutdownAsync();
}
