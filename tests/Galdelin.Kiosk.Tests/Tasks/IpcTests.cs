using System.Diagnostics;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Microsoft.Extensions.Configuration;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The kiosk's client of the watchdog's pipe, as AddKioskPipes registers it, against the watchdog
/// stand-in (stubs/Watchdog) started beside it. The pipe name is fixed, so these tests run one
/// after another.
/// </summary>
[Collection("Watchdog pipe")]
public class IpcTests
{
    private static IWatchdogClient KioskSideClient() =>
        new ServiceCollection().AddLogging().AddKioskPipes(new ConfigurationBuilder().Build())
            .BuildServiceProvider().GetRequiredService<IWatchdogClient>();

    [Fact]
    public async Task Kiosk_asks_the_watchdog_for_its_version_pauses_it_and_gets_unknown_for_shutdown()
    {
        using Process watchdog = await StartWatchdogAsync();
        try
        {
            IWatchdogClient client = KioskSideClient();

            Assert.Equal("1.0.0.0", await client.GetVersionAsync());
            string paused = await client.PauseWatchdogAsync();
            Assert.StartsWith("paused until ", paused);
            // The watchdog's server has no Shutdown case: it answers Unknown with no data.
            Assert.Null(await client.ShutdownAsync());
            Assert.Equal("1.0.0.0", await client.GetVersionAsync());
        }
        finally
        {
            watchdog.Kill();
            await watchdog.WaitForExitAsync();
        }

        // With no watchdog the request gives up when its 5 s send timeout runs out.
        var stopwatch = Stopwatch.StartNew();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => KioskSideClient().GetVersionAsync());
        Assert.InRange(stopwatch.Elapsed, TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(30));
    }

    private static async Task<Process> StartWatchdogAsync()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "Watchdog")))
            dir = Path.GetDirectoryName(dir);
        string dll = Directory.GetFiles(Path.Combine(dir, "stubs", "Watchdog", "bin"), "Watchdog.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();

        var watchdog = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardOutput = true, RedirectStandardError = true });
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
