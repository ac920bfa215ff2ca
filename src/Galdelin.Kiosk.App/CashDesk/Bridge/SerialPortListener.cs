/*
 * Holds one byte stream to the cash desk at a time, either an open serial port or an accepted TCP
 * client. It splits incoming bytes into terminated messages and writes back the reply the bound
 * handler returns for each one. Bind must come before Start. Start launches a single background
 * loop that is stopped through _cts, and StopAsync cancels that loop and waits for it. Messages on
 * a stream are handled strictly one after another, and each open and each loss of a stream is
 * published through _stream and ConnectionChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CashDesk.Bridge;

/// <summary>
/// Serves the cash desk over RS232: it opens <see cref="SerialPortOptions.PortName"/> and
/// keeps reading until it is stopped.
/// </summary>
/// <remarks>
/// <para>
/// The port is held at all times — it is not opened for a message and closed after it, and
/// it is reopened with back-off whenever it goes away.
/// </para>
/// <para>
/// No hardware handshake is set on the port.
/// </para>
/// </remarks>
public sealed class SerialPortListener : IAsyncDisposable
{
    private readonly ILogger<SerialPortListener> _logger;

    /// <remarks>
    /// Set through <see cref="Bind"/>, not by the caller of <see cref="Start"/>.
    /// </remarks>
    private Func<byte[], CancellationToken, Task<byte[]>>? _handler;

    /// <summary>The reply a message gets when it is too long to belong to the protocol.</summary>
    private Func<string, byte[]>? _reject;

    /// <summary>Stream of the live connection, or <c>null</c> while there is none.</summary>
    private volatile Stream? _stream;
    /// <summary>
    /// Start creates _cts and StopAsync clears it, and StopAsync treats null as nothing running.
    /// _loop keeps the last loop task.
    /// </summary>
    private CancellationTokenSource? _cts;
    private Task? _loop;

    /// <summary>Each reply needs the stream to itself.</summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public SerialPortListener(SerialPortOptions options, ILogger<SerialPortListener> logger)
    {
        Options = options;
        _logger = logger;
    }

    public SerialPortOptions Options { get; }

    /// <summary>Called by whatever decodes what the cash desk sends.</summary>
    internal void Bind(
        Func<byte[], CancellationToken, Task<byte[]>> handler,
        Func<string, byte[]> reject)
    {
        // The reader calls _handler for every complete message and _reject for one over the size
        // limit.
        _handler = handler;
        _reject = reject;
    }

    /// <summary>Starts serving the port.</summary>
    /// <remarks>
    /// Returns once the listening loop is running, not once the port is open — the port
    /// may be absent at startup and appear later.
    /// </remarks>
    public void Start()
    {
        // Without a handler there is nothing to answer with, so Start refuses instead of launching
        // a loop.
        if (_handler is null)
        {
            throw new InvalidOperationException("No message handler bound.");
        }

        // A second Start while the loop still runs is ignored, which keeps a single reader on the
        // stream.
        if (_loop is { IsCompleted: false })
        {
            return;
        }

        TcpListener? server = null;
        // The TCP listener starts here, synchronously, so a bind failure throws from Start and
        // LocalTcpPort is set by the time Start returns. With port 0 the system picks a port, and
        // LocalTcpPort reports it.
        if (Options.TcpListenPort is { } tcpPort)
        {
            // The TCP listener is a test harness; the cash desk itself uses the COM port.
            server = new TcpListener(IPAddress.Parse(Options.TcpBindAddress), tcpPort);
            server.Start();
            LocalTcpPort = ((IPEndPoint)server.LocalEndpoint).Port;
        }

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        // The choice of loop is made once here. The serial loop never falls back to TCP, and the
        // TCP loop never falls back to serial.
        _loop = Task.Run(() => server is not null
            ? RunTcpAsync(server, ct)
            : RunSerialAsync(ct));
    }

    /// <summary>Stops serving and waits until the loop has ended.</summary>
    public async Task StopAsync()
    {
        if (_cts is null)
        {
            return;
        }

        // Cancelling ends the pending read, accept or delay. An OperationCanceledException that
        // reaches the await is swallowed, so a normal stop does not throw.
        _cts.Cancel();
        try
        {
            await _loop!;
        }
        catch (OperationCanceledException)
        {
        }

        _cts.Dispose();
        _cts = null;
    }

    /// <summary>Port the TCP test mode listens on, while it runs.</summary>
    public int? LocalTcpPort { get; private set; }

    /// <summary>TCP test mode: accept, serve one cash desk to its disconnect, accept again — until stopped.</summary>
    /// <remarks>
    /// The same loop and the same framing as the COM port. One connection is served at a time;
    /// the listener backlog holds the next one until this one returns.
    /// </remarks>
    private async Task RunTcpAsync(TcpListener server, CancellationToken ct)
    {
        _logger.LogInformation(
            "Listening on TCP {Address}:{Port} (test mode)", Options.TcpBindAddress, LocalTcpPort);

        try
        {
            while (!ct.IsCancellationRequested)
            {
                // The token ends the wait for a client when the listener is stopped. The using
                // disposes each client before the next accept.
                using var client = await server.AcceptTcpClientAsync(ct);
                // Messages are short and the answer has to go at once: Nagle would sit on it.
                client.NoDelay = true;

                _logger.LogInformation(
                    "Cash desk connected from {Remote}", client.Client.RemoteEndPoint);

                try
                {
                    await ReadLoopAsync(client.GetStream(), ct);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // A stop ends the loop. Any other failure of the connection, including the
                    // IOException for a zero-byte read, is logged and the loop accepts the next
                    // client.
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogInformation("Cash desk disconnected: {Reason}", ex.Message);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Stopping the listener frees the TCP port, and LocalTcpPort goes back to null.
            server.Stop();
            LocalTcpPort = null;
        }
    }

    /// <summary>Holds the port open, reopening it with back-off whenever it goes away.</summary>
    private async Task RunSerialAsync(CancellationToken ct)
    {
        // The delay doubles after each wait, up to ReconnectMaxDelay. With the defaults the waits
        // are 1 s, 2 s, 4 s, 8 s, then 10 s.
        var delay = Options.ReconnectMinDelay;
        var missingLogged = false;

        while (!ct.IsCancellationRequested)
        {
            // Checking the listed names first avoids an Open attempt, and its error log, on every
            // round while the device is absent.
            if (!IsPortAvailable(Options.PortName))
            {
                // Logged once as a warning until the port shows up.
                if (!missingLogged)
                {
                    _logger.LogWarning("Port {Port} is not available, waiting for it to appear",
                        Options.PortName);
                    missingLogged = true;
                }
            }
            else
            {
                // Cleared so that a later disappearance of the port is warned about again.
                missingLogged = false;
                var opened = await TryRunSerialOnceAsync(ct);

                // The port was up and worked before it was lost, so the next attempt should be fresh.
                if (opened)
                {
                    // Because of this reset, the first wait after a connection is lost is always
                    // ReconnectMinDelay, and the doubling starts over from there.
                    delay = Options.ReconnectMinDelay;
                }

                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }

            try
            {
                await Task.Delay(delay, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            delay = TimeSpan.FromMilliseconds(Math.Min(
                delay.TotalMilliseconds * 2,
                Options.ReconnectMaxDelay.TotalMilliseconds));
        }
    }

    /// <summary>
    /// Names are compared ignoring case, so "com3" matches a listed "COM3".
    /// </summary>
    private static bool IsPortAvailable(string portName)
        => Array.Exists(SerialPort.GetPortNames(),
            name => string.Equals(name, portName, StringComparison.OrdinalIgnoreCase));

    /// <summary>Opens the port once and serves it until something breaks the connection.</summary>
    /// <returns>Whether the port ever opened, which decides how long to wait to retry.</returns>
    private async Task<bool> TryRunSerialOnceAsync(CancellationToken ct)
    {
        var opened = false;
        try
        {
            using var port = new SerialPort(
                Options.PortName, Options.BaudRate, Options.Parity, Options.DataBits, Options.StopBits);

            port.Open();
            // Set only after Open succeeds, so a failed Open returns false and the back-off keeps
            // growing.
            opened = true;
            _logger.LogInformation("Port {Port} opened", Options.PortName);

            // This returns normally only once a stop has been requested. An I/O error or a closed
            // port throws, is logged below, and ends this attempt.
            await ReadLoopAsync(port.BaseStream, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Port {Port} failed", Options.PortName);
        }

        return opened;
    }

    /// <summary><c>true</c> while a connection is held open.</summary>
    public bool IsConnected => _stream is not null;

    /// <summary>Fires when a connection opens and again when it is lost.</summary>
    public event Action<bool>? ConnectionChanged;

    /// <summary>
    /// Publishes the stream for IsConnected and raises ConnectionChanged(true) before reading. The
    /// finally clears the stream and raises false whether reading ended by a stop or by an error,
    /// so every true is followed by a false.
    /// </summary>
    internal async Task ReadLoopAsync(Stream stream, CancellationToken ct)
    {
        _stream = stream;
        ConnectionChanged?.Invoke(true);
        try
        {
            await ReadMessagesAsync(stream, ct);
        }
        finally
        {
            _stream = null;
            ConnectionChanged?.Invoke(false);
        }
    }

    /// <summary>Gathers bytes into messages and answers each one.</summary>
    private async Task ReadMessagesAsync(Stream stream, CancellationToken ct)
    {
        // A new splitter per connection, so partial bytes from an earlier connection never carry
        // over.
        var splitter = new MessageSplitter(Options.MaxMessageBytes);
        var buffer = new byte[512];
        var results = new List<SplitResult>();

        while (!ct.IsCancellationRequested)
        {
            int read;
            // Only reads that begin with a partial message are timed. Waiting for the first byte
            // of a new message has no limit.
            if (splitter.HasPending)
            {
                // A half message that never gets its terminator would otherwise sit in the
                // buffer for ever and be glued onto whatever the cash desk sends next, so it
                // is only given limited time to finish.
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // The timeout restarts for each read, so a message that keeps arriving a byte at a
                // time, each within MessageTimeout, is not dropped by it.
                timeout.CancelAfter(Options.MessageTimeout);
                try
                {
                    read = await stream.ReadAsync(buffer, timeout.Token);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    // The filter only catches the timeout's own cancellation, so a stop request
                    // still propagates. Reset discards the partial bytes, and the next read is
                    // untimed.
                    _logger.LogWarning(
                        "Incomplete message dropped after {Timeout}", Options.MessageTimeout);
                    splitter.Reset();
                    continue;
                }
            }
            else
            {
                read = await stream.ReadAsync(buffer, ct);
            }

            if (read == 0)
            {
                // End of the stream means the other side closed the connection, so any
                // half-read message goes with it.
                throw new IOException("Port closed (read returned 0).");
            }

            // results is reused across reads, so it is cleared before each Feed. One read can
            // yield several messages, or none while no terminator has arrived.
            results.Clear();
            splitter.Feed(buffer.AsSpan(0, read), results);

            foreach (var result in results)
            {
                // A null Message marks input that exceeded MaxMessageBytes. It gets the rejection
                // reply and never reaches the handler.
                if (result.Message is null)
                {
                    _logger.LogWarning(
                        "Message longer than {Max} bytes dropped", Options.MaxMessageBytes);
                    await WriteAsync(stream, _reject!($"Message is longer than {Options.MaxMessageBytes} bytes"), ct);
                    continue;
                }

                _logger.LogInformation("RX {Message}", Encoding.UTF8.GetString(result.Message));

                // The handler is awaited before the next message is taken, so replies go out in
                // the order the messages arrived.
                var reply = await _handler!(result.Message, ct);
                await WriteAsync(stream, reply, ct);
            }
        }
    }

    private async Task WriteAsync(Stream stream, byte[] bytes, CancellationToken ct)
    {
        // The lock serialises writes on this listener, and the token lets a stop abandon the wait
        // for it.
        await _writeLock.WaitAsync(ct);
        try
        {
            // The trailing terminator is left out of the log.
            _logger.LogInformation(
                "TX {Message}", Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1));

            await stream.WriteAsync(bytes, ct);
            // Flushing after each reply sends it to the port or socket at once instead of leaving
            // it buffered.
            await stream.FlushAsync(ct);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Disposing does the same as StopAsync, so it is harmless after a stop has already run.
        await StopAsync();
    }
}
