/*
 * Client-side connection logic: reuses a connected stream, otherwise opens a new local pipe client
 * and waits for a server within the timeout (15 seconds by default).
 */
using System.IO.Pipes;
namespace Galdelin.Kiosk.Ipc.Pipes;

public class NamedPipeClientChannel(
    string pipeName,
    int timeoutSeconds = 15) : BasePipeChannel(pipeName, timeoutSeconds)
{
    protected override async Task EnsureConnectedAsync(
        CancellationToken token,
        TimeSpan? timeout)
    {
        if (Stream is { IsConnected: true })
            return;

        Stream?.Dispose();

        var clientStream = new NamedPipeClientStream(
            ".",
            PipeName,
            PipeDirection.InOut,
            PipeOptions.Asynchronous);

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        cts.CancelAfter(timeout ?? DefaultTimeout);

        // Waits until the server side exists and accepts; timeout or cancellation throws.
        await clientStream.ConnectAsync(cts.Token);
        Stream = clientStream;
    }
}
