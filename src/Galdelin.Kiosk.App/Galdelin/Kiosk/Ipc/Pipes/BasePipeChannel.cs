/*
 * Provides line-framed JSON messaging over a pipe stream for both the client and server channels.
 * Every send and listen first asks the subclass to ensure a live connection, which may replace
 * Stream. Each message is one UTF-8 JSON object ending in a newline, and reads take one line at a
 * time through a StreamReader cached for the current stream. A read that hits end of stream
 * discards the stream, so the next call reconnects.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace Galdelin.Kiosk.Ipc.Pipes;

public abstract class BasePipeChannel(string pipeName, int timeoutSeconds) : IDisposable
{
    protected PipeStream? Stream;
    private StreamReader? _reader;
    /// <summary>
    /// Remembers which stream the cached reader wraps, so a reconnect is detected by reference.
    /// </summary>
    private PipeStream? _readerStream;
    protected readonly string PipeName = pipeName;
    protected readonly TimeSpan DefaultTimeout =
        TimeSpan.FromSeconds(timeoutSeconds);

    public bool IsConnected => Stream?.IsConnected ?? false;

    public async Task SendAsync<T>(
        T obj,
        CancellationToken token = default,
        TimeSpan? timeout = default)
    {
        await EnsureConnectedAsync(token, timeout);

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        // This limit covers only the write and flush; connecting was bounded separately.
        cts.CancelAfter(timeout ?? DefaultTimeout);

        // Default serializer output is single-line and escapes newlines inside strings, so the
        // added newline is the only frame delimiter.
        var json = JsonSerializer.Serialize(obj) + "\n";
        var bytes = Encoding.UTF8.GetBytes(json);

        await Stream!.WriteAsync(bytes, 0, bytes.Length, cts.Token);
        await Stream.FlushAsync(cts.Token);
    }

    public async Task<T?> ListenAsync<T>(
        CancellationToken token = default,
        TimeSpan? timeout = default)
    {
        await EnsureConnectedAsync(token, timeout);

        // The reader buffers data it has read ahead, so it is reused while the stream stays the
        // same and rebuilt only after a reconnect; leaveOpen keeps its disposal from closing the
        // pipe.
        if (_reader == null || !ReferenceEquals(_readerStream, Stream))
        {
            _reader?.Dispose();
            _reader = new StreamReader(Stream!, Encoding.UTF8, leaveOpen: true);
            _readerStream = Stream;
        }
        var reader = _reader;

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        cts.CancelAfter(timeout ?? DefaultTimeout);

        try
        {
            string? line = await reader.ReadLineAsync(cts.Token);
            if (line == null)
            {
                // The other end has closed. On Linux the stream still says it is connected, so it
                // is dropped here and the next call waits for (or makes) a new connection.
                Stream!.Dispose();
                Stream = null;
                return default;
            }

            // A malformed line throws a JSON exception to the caller rather than returning null.
            return JsonSerializer.Deserialize<T>(line);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new TimeoutException($"Pipe '{PipeName}' timed out while waiting for data.");
        }
    }

    protected abstract Task EnsureConnectedAsync(CancellationToken token, TimeSpan? timeout);

    public void Dispose()
    {
        Stream?.Dispose();
        GC.SuppressFinalize(this);
    }
}
