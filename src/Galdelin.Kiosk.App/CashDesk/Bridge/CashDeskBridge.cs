/*
 * Wires the serial listener to the JSON protocol. The constructor builds the protocol over the
 * service and binds its handler and rejection to the listener, so the listener answers every
 * delivered or refused message with no further calls here. Opening only starts the listener, and
 * closing and disposal pass straight through to it.
 */
using Microsoft.Extensions.Logging;

namespace CashDesk.Bridge;

/// <summary>
/// Puts the JSON dialect on top of the physical serial port.
/// The engine behind it is <see cref="ICashDeskService"/>.
/// </summary>
public sealed class CashDeskBridge : ICashDeskBridge, IAsyncDisposable
{
    private readonly SerialPortListener _listener;

    public CashDeskBridge(
        ICashDeskService service, SerialPortListener listener, ILogger<CashDeskBridge> logger)
    {
        _listener = listener;
        // Created before Bind, which takes the protocol's handler as its first delegate.
        Protocol = new JsonProtocol(service, logger);

        // The protocol answers every message it is handed; a message the
        // listener refuses is answered with the protocol's rejection.
        listener.Bind(Protocol.HandleAsync, JsonProtocol.Reject);
    }

    internal JsonProtocol Protocol { get; }

    /// <summary>Starts listening on the port: there is no answer message for it.</summary>
    public Task OpenConnection(CancellationToken ct = default)
    {
        _listener.Start();
        return Task.CompletedTask;
    }

    /// <summary>Stops listening and releases the port.</summary>
    public Task CloseConnection() => _listener.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await _listener.DisposeAsync();
    }
}
