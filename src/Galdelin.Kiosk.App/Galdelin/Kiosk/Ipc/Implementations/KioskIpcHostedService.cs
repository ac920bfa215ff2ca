/*
 * Runs the kiosk side of the pipe protocol as a hosted background loop. Each pass waits with no
 * time limit for a client and a line, ignores anything that is not a "Request", runs the matching
 * IKioskCommands method, and writes back one "Response" echoing the command name. Restart and
 * Shutdown pass the request's Data through as the reason. Unrecognised commands get an "Unknown"
 * reply with no data. Cancellation of the host token ends the loop; any other error is logged and
 * retried after a pause.
 */
using Galdelin.Kiosk.Ipc.Consts;
using Galdelin.Kiosk.Ipc.Data;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Ipc.Pipes;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Ipc.Implementations;

public class KioskIpcHostedService : BackgroundService
{
    private readonly ILogger<KioskIpcHostedService> _logger;
    private readonly IKioskCommands _commands;
    private readonly NamedPipeServerChannel _channel;

    public KioskIpcHostedService(
        ILogger<KioskIpcHostedService> logger,
        IKioskCommands commands)
    {
        _logger = logger;
        _commands = commands;
        _channel = new("Dispatcher.Next.Kiosk.Pipe");
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation(
            "Kiosk IPC service (Server) started on {Pipe}",
            "Dispatcher.Next.Kiosk.Pipe");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // An infinite timeout means the loop blocks until a client connects and sends a
                // line, instead of throwing TimeoutException while idle.
                var msg = await _channel.ListenAsync<IpcMessage>(stoppingToken, Timeout.InfiniteTimeSpan);
                // Null arrives when the client disconnected; skipping it makes the next listen
                // wait for a new connection.
                if (msg is not { Type: "Request" }) continue;

                _logger.LogInformation("Received {Command} from watchdog", msg.Command);

                var response = msg.Command switch
                {
                    IpcCommands.GetVersion => new IpcMessage("Response", IpcCommands.GetVersion,
                        await _commands.GetVersionAsync()),
                    IpcCommands.Restart => new IpcMessage("Response", IpcCommands.Restart,
                        await _commands.RestartAsync(msg.Data)),
                    IpcCommands.Shutdown => new IpcMessage("Response", IpcCommands.Shutdown,
                        await _commands.ShutdownAsync(msg.Data)),
                    _ => new IpcMessage("Response", IpcCommands.Unknown, null!)
                };

                // Passing default leaves the timeout null, so the channel's 15-second default
                // bounds the write.
                await _channel.SendAsync(response, stoppingToken, default);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Kiosk IPC communication loop");

                // The 2-second delay stops a repeating failure from spinning the loop; if the host
                // stops during the delay, the cancellation escapes the catch and ends the method.
                await Task.Delay(2000, stoppingToken);
            }
        }
    }

    public override void Dispose()
    {
        // Closes the pipe stream so the pipe name is released.
        _channel.Dispose();

        base.Dispose();
    }
}
