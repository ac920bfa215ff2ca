/*
 * Sends commands to the kiosk process over a named pipe whose name matches the one
 * KioskIpcHostedService serves. Each method builds a "Request" message, writes it as one JSON
 * line, then reads the next line as the reply and returns its Data. All methods share one channel,
 * which connects on first use and reconnects after the server closes the pipe. Replies are matched
 * to requests only by order, so each call relies on the next message read being its own answer.
 */
using Galdelin.Kiosk.Ipc.Consts;
using Galdelin.Kiosk.Ipc.Data;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Galdelin.Kiosk.Ipc.Pipes;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace Galdelin.Kiosk.Ipc.Implementations.Clients;

/// <summary>
/// A WCF-like client proxy for communication with the Kiosk service.
/// </summary>
public class KioskClient(ILogger<KioskClient> logger) : IKioskClient
{
    /// <summary>
    /// Uses the channel's 15-second default for connecting, writing and waiting for a reply.
    /// </summary>
    private readonly NamedPipeClientChannel _channel = new("Dispatcher.Next.Kiosk.Pipe");

    /// <inheritdoc />
    public async Task<string?> GetVersionAsync(
        CancellationToken token = default)
    {
        logger.LogInformation("Sending GetVersion request to kiosk...");

        var request = new IpcMessage(
            "Request",
            IpcCommands.GetVersion,
            null!);

        await _channel.SendAsync(
            request,
            token);

        var response = await _channel.ListenAsync<IpcMessage>(
            token);

        // Null when the server closed the pipe instead of replying, or when the reply carried no
        // data.
        return response?.Data;
    }

    /// <inheritdoc />
    public async Task<string?> RestartKioskAsync(
        string? restartReason = null,
        CancellationToken token = default)
    {
        logger.LogInformation("Sending RestartKiosk request to kiosk...");

        // Sends Restart rather than RestartKiosk, because Restart is the command the kiosk
        // server's switch handles; the reason travels in Data.
        var request = new IpcMessage(
            "Request",
            IpcCommands.Restart,
            restartReason!);

        await _channel.SendAsync(
            request,
            token);

        var response = await _channel.ListenAsync<IpcMessage>(
            token);

        return response?.Data;
    }

    /// <inheritdoc />
    public async Task<string?> ShutdownKioskAsync(
        string? shutdownReason = null,
        CancellationToken token = default)
    {
        logger.LogInformation("Sending ShutdownKiosk request to kiosk...");

        var request = new IpcMessage(
            "Request",
            IpcCommands.Shutdown,
            shutdownReason!);

        await _channel.SendAsync(
            request,
            token);

        var response = await _channel.ListenAsync<IpcMessage>(
            token);
        
        return response?.Data;
    }
}
