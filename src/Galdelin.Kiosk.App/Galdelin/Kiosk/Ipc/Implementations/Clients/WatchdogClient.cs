/*
 * Sends commands to the watchdog process over the pipe that WatchdogIpcHostedService serves, using
 * the same request-then-reply pattern as the kiosk client. Each call writes one JSON-line
 * "Request", reads the next line as the answer and returns its Data, or null if the pipe closed
 * first. The single shared channel connects lazily and reconnects after a dropped connection, and
 * replies are paired with requests by order alone.
 */
using Galdelin.Kiosk.Ipc.Consts;
using Galdelin.Kiosk.Ipc.Data;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Galdelin.Kiosk.Ipc.Pipes;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Ipc.Implementations.Clients;

/// <summary>
/// A WCF-like client proxy for communication with the Watchdog service.
/// </summary>
public class WatchdogClient(
    ILogger<WatchdogClient> logger) : IWatchdogClient
{
    private readonly NamedPipeClientChannel _channel = new("Watchdog.Next.Pipe");

    /// <inheritdoc />
    public async Task<string?> GetVersionAsync(
        CancellationToken token = default)
    {
        logger.LogInformation("Sending GetVersion request to watchdog...");

        var request = new IpcMessage(
            "Request",
            IpcCommands.GetVersion,
            null!);
            
        // The 5-second limit applies to connecting and writing only; the following ListenAsync
        // still waits up to the 15-second default.
        await _channel.SendAsync(
            request,
            token,
            TimeSpan.FromSeconds(5));

        var response = await _channel.ListenAsync<IpcMessage>(
            token);

        return response?.Data;
    }

    /// <inheritdoc />
    public async Task<string?> PauseWatchdogAsync(
        CancellationToken token = default)
    {
        logger.LogInformation("Sending PauseWatchdog request to watchdog...");

        var request = new IpcMessage(
            "Request",
            IpcCommands.PauseWatchdog,
            null!);

        await _channel.SendAsync(
            request,
            token);

        var response = await _channel.ListenAsync<IpcMessage>(
            token);

        return response?.Data;
    }

    /// <inheritdoc />
    public async Task<string?> ShutdownAsync(
        CancellationToken token = default)
    {
        logger.LogInformation("Sending Shutdown request to watchdog...");
        
        var request = new IpcMessage(
            "Request",
            IpcCommands.Shutdown,
            null!);

        await _channel.SendAsync(
            request,
            token);

        var response = await _channel.ListenAsync<IpcMessage>(
            token);

        return response?.Data;
    }
}
