/*
 * Server-side connection logic for the shared pipe channel. When no client is connected, it drops
 * the old stream, creates a single-instance server pipe and waits for a client within the given
 * timeout. Only a successful wait installs the new stream.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Galdelin.Kiosk.Ipc.Pipes;

public class NamedPipeServerChannel : BasePipeChannel
{
    public NamedPipeServerChannel(
        string pipeName,
        int timeoutSeconds = 15) : base(pipeName, timeoutSeconds)
    {
    }

    protected override async Task EnsureConnectedAsync(
        CancellationToken token, TimeSpan? timeout)
    {
        if (Stream is { IsConnected: true })
            return;

        Stream?.Dispose();

        var serverStream = new NamedPipeServerStream(
            PipeName,
            PipeDirection.InOut,
            maxNumberOfServerInstances: 1,
            transmissionMode: PipeTransmissionMode.Byte,
            options: PipeOptions.Asynchronous);

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        cts.CancelAfter(timeout ?? DefaultTimeout);

        try
        {
            // The servers listen with an infinite timeout, so this wait lasts until a client
            // connects or the host stops.
            await serverStream.WaitForConnectionAsync(cts.Token);
        }
        catch
        {
            // Disposing the unconnected stream frees the pipe name before the next attempt.
            serverStream.Dispose();
            throw;
        }
        Stream = serverStream;
    }
}
