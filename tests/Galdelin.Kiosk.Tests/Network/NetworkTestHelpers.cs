/*
 * Serves the network tests and file downloads with shared helpers. NetworkHostFixture brings up
 * the network host once per test class or collection, and its static Run executes a command that
 * must succeed. RecordingMediator stands in for MediatR and queues every request and notification
 * so tests can filter them by type. FolderServer answers HTTP GETs with the files under a folder
 * and logs each requested path.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using MediatR;

namespace Galdelin.Kiosk.Tests.Network;

/// <summary>
/// The network host of .ci/network-host.sh (NetworkManager and ModemManager on the system bus, two
/// ifb links kifb0/kifb1 in the namespace "kiosknet"); started here when it is not running yet.
/// </summary>
public sealed class NetworkHostFixture
{
    /// <summary>
    /// Climbs from the test binaries' folder up to the first ancestor holding .ci/network-host.sh.
    /// At the filesystem root Path.GetDirectoryName returns null, which ends the loop and fails the
    /// assertion.
    /// </summary>
    public NetworkHostFixture()
    {
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, ".ci", "network-host.sh")))
            dir = Path.GetDirectoryName(dir);
        Assert.NotNull(dir);
        Run("bash", Path.Combine(dir, ".ci", "network-host.sh"));
    }

    /// <summary>
    /// Both arguments and output travel without shell quoting. The returned text is stdout followed
    /// by stderr, which callers such as Routes() search. A non-zero exit fails the test with the
    /// command line and its output.
    /// </summary>
    public static string Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in args)
            info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{file} {string.Join(' ', args)}: {output}");
        return output;
    }
}

/// <summary>
/// Test classes that join this collection share one fixture instance, so the script runs once for
/// all of them.
/// </summary>
[CollectionDefinition("network host")]
public class NetworkHostCollection : ICollectionFixture<NetworkHostFixture>;

/// <summary>Keeps what the code under test sends and publishes through MediatR.</summary>
public sealed class RecordingMediator : IMediator
{
    /// <summary>
    /// A concurrent queue lets the code under test enqueue from background tasks while a test polls
    /// Of&lt;T&gt;.
    /// </summary>
    public ConcurrentQueue<object> Messages { get; } = new();

    public IEnumerable<T> Of<T>() => Messages.OfType<T>();

    /// <summary>
    /// Every request is answered with default(TResponse), so a caller expecting a result gets null
    /// or zero.
    /// </summary>
    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        Messages.Enqueue(request);
        return Task.FromResult(default(TResponse));
    }

    public Task<object> Send(object request, CancellationToken cancellationToken = default)
    {
        Messages.Enqueue(request);
        return Task.FromResult<object>(null);
    }

    public Task Publish(object notification, CancellationToken cancellationToken = default)
    {
        Messages.Enqueue(notification);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Forwards to the object overload, so each notification is queued once whichever overload is
    /// called.
    /// </summary>
    public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification => Publish((object)notification, cancellationToken);
}

/// <summary>Serves the files of a folder over HTTP on 127.0.0.1 (the downloaders' update and content server).</summary>
public sealed class FolderServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Root { get; }
    public string Url { get; }
    public ConcurrentQueue<string> Requested { get; } = new();

    public FolderServer(string root)
    {
        Root = root;
        // HttpListener prefixes must end with a slash.
        Url = TestPaths.FreeUrl().Replace("localhost", "127.0.0.1") + "/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Once Dispose closes the listener, the pending GetContextAsync throws and the loop
            // ends.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            string relative = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/'));
            // The path is queued before the lookup, so requests for missing files are recorded
            // too.
            Requested.Enqueue(relative);
            string path = Path.Combine(Root, relative);
            if (File.Exists(path))
            {
                byte[] bytes = await File.ReadAllBytesAsync(path);
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Closing the response sends it, and a 404 is sent with an empty body.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
