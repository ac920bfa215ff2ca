/*
 * Runs the watchdog side of the pipe protocol as a hosted background loop. It waits with no time
 * limit for one JSON line from a client, drops anything that is not a "Request", dispatches
 * GetVersion, PauseWatchdog, GetStatus or Shutdown to IWatchdogCommands, and writes a "Response"
 * with the same command name and the result as Data. Any other command gets an "Unknown" reply
 * with null data. Host cancellation breaks the loop; other exceptions are logged and followed by a
 * two-second pause.
 */
using Galdelin.Kiosk.Ipc.Consts;
using Galdelin.Kiosk.Ipc.Data;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Ipc.Pipes;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Ipc.Implementations;

public class WatchdogIpcHostedService(
    ILogger<WatchdogIpcHostedService> logger,
    IWatchdogCommands commands) : BackgroundService
{
    /// <summary>
    /// Pipe name must match the one WatchdogClient connects to.
    /// </summary>
    private readonly NamedPipeServerChannel _channel = new("Watchdog.Next.Pipe");

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation(
            "Watchdog IPC service (Server) started on {Pipe}",
            "Watchdog.Next.Pipe");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var msg = await _channel.ListenAsync<IpcMessage>(stoppingToken, Timeout.InfiniteTimeSpan);
                // Null means the client hung up; the next iteration waits for a new connection.
                if (msg is not { Type: "Request" }) continue;

                logger.LogInformation("Received {Command} from kiosk", msg.Command);

                // Only the matching arm's command method is awaited; the others are never called.
                var response = msg.Command switch
                {
                    IpcCommands.GetVersion => new IpcMessage(
                        "Response", IpcCommands.GetVersion,
                        await commands.GetVersionAsync()),

                    IpcCommands.PauseWatchdog => new IpcMessage(
                        "Response", IpcCommands.PauseWatchdog,
                        await commands.PauseWatchdogAsync()),

                    IpcCommands.GetStatus => new IpcMessage(
                        "Response", IpcCommands.GetStatus,
                        await commands.GetStatusAsync()),

                    IpcCommands.Shutdown => new IpcMessage(
                        "Response", IpcCommands.Shutdown,
                        await commands.ShutdownAsync()),

                    _ => new IpcMessage("Response", IpcCommands.Unknown, null!)
                };

                // A null timeout here falls back to the channel's 15-second default.
                await _channel.SendAsync (response, stoppingToken, default);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in Watchdog IPC communication loop");

                // Pause before retrying so a persistent error does not loop at full speed.
                await Task.Delay(2000, stoppingToken);
            }
        }
    }

    public override void Dispose()
    {
        _channel.Dispose();

        base.Dispose();
    }
}
