using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Ipc.Consts;
using Galdelin.Kiosk.Ipc.Data;
using Galdelin.Kiosk.Ipc.Implementations.Clients;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Galdelin.Kiosk.Ipc.Pipes;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The pipe link as the start joins it (AddKioskPipes): the kiosk's server answers the watchdog's
/// client (038's KioskClient, as the watchdog stand-in sends it), and the kiosk's client asks the
/// watchdog stand-in (stubs/Watchdog) started beside it. The pipe names are fixed and every started
/// host serves the kiosk's, so this runs alone.
/// </summary>
[Collection("Watchdog pipe")]
public class IpcTests
{
    [Fact]
    public async Task Kiosk_and_watchdog_answer_each_other_and_an_unknown_command_gets_unknown()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        await app.StartAsync();
        try
        {
            // The watchdog asks the kiosk: a command the server does not know gets Unknown, and
            // once that client has gone a new one is answered on a connection of its own (the
            // stand-in's one-request mode, then 038's KioskClient twice on its one connection).
            string version = await app.Services.GetRequiredService<IKioskCommands>().GetVersionAsync();
            using (var channel = new NamedPipeClientChannel(PipeNames.KioskPipe))
            {
                await channel.SendAsync(new IpcMessage("Request", "Bogus", null));
                Assert.Equal(new IpcMessage("Response", IpcCommands.Unknown, null), await channel.ListenAsync<IpcMessage>());
            }
            using (Process asking = Process.Start(new ProcessStartInfo("dotnet", $"\"{WatchdogDll()}\" kiosk GetVersion") { RedirectStandardOutput = true }))
            {
                string answer = await asking.StandardOutput.ReadToEndAsync();
                await asking.WaitForExitAsync();
                Assert.Equal(version, answer.Trim().Split('\n').Last());
            }
            var kioskClient = new KioskClient(NullLogger<KioskClient>.Instance);
            Assert.Equal(version, await kioskClient.GetVersionAsync());
            Assert.Equal(version, await kioskClient.GetVersionAsync());

            IWatchdogClient client = app.Services.GetRequiredService<IWatchdogClient>();
            using (Process watchdog = await StartWatchdogAsync())
            {
                try
                {
                    Assert.Equal("1.0.0.0", await client.GetVersionAsync());
                    string paused = await client.PauseWatchdogAsync();
                    Assert.StartsWith("paused until ", paused);
                    // The watchdog's server carries out the kiosk's Shutdown: the stand-in answers, then ends.
                    Assert.Equal("shutdown_ok", await client.ShutdownAsync());
                    await watchdog.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(30));
                }
                finally
                {
                    watchdog.Kill();
                    await watchdog.WaitForExitAsync();
                }
            }

            // With no watchdog a new client's request gives up when its 5 s send timeout runs out.
            var stopwatch = Stopwatch.StartNew();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new WatchdogClient(NullLogger<WatchdogClient>.Instance).GetVersionAsync());
            Assert.InRange(stopwatch.Elapsed, TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(30));
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task Two_messages_that_arrive_together_are_both_read()
    {
        // Two requests written at once, as a client that sends its next request before the answer
        // does; the server's channel reads them one call at a time.
        string name = $"kiosk-tests-{Guid.NewGuid():N}";
        using var server = new NamedPipeServerChannel(name);
        var first = server.ListenAsync<IpcMessage>(default, TimeSpan.FromSeconds(10));
        using var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
        await client.ConnectAsync(10000);
        await client.WriteAsync(Encoding.UTF8.GetBytes(
            JsonSerializer.Serialize(new IpcMessage("Request", IpcCommands.GetVersion, null)) + "\n" +
            JsonSerializer.Serialize(new IpcMessage("Request", IpcCommands.Restart, "Update")) + "\n"));
        await client.FlushAsync();

        Assert.Equal(IpcCommands.GetVersion, (await first).Command);
        Assert.Equal(new IpcMessage("Request", IpcCommands.Restart, "Update"), await server.ListenAsync<IpcMessage>(default, TimeSpan.FromSeconds(5)));
    }

    private static string WatchdogDll()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "Watchdog")))
            dir = Path.GetDirectoryName(dir);
        return Directory.GetFiles(Path.Combine(dir, "stubs", "Watchdog", "bin"), "Watchdog.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
    }

    private static async Task<Process> StartWatchdogAsync()
    {
        var watchdog = Process.Start(new ProcessStartInfo("dotnet", $"\"{WatchdogDll()}\"") { RedirectStandardOutput = true, RedirectStandardError = true });
        var started = new TaskCompletionSource();
        watchdog.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.Contains("started on Watchdog.Next.Pipe") == true)
                started.TrySetResult();
        };
        watchdog.BeginOutputReadLine();
        await started.Task.WaitAsync(TimeSpan.FromSeconds(30));
        return watchdog;
    }
}

[CollectionDefinition("Watchdog pipe", DisableParallelization = true)]
public class WatchdogPipeCollection;
