using System.Diagnostics;
using System.Diagnostics.Tracing;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Services.Health;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Health;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Payments;
using Garvifen.BusinessObjects.PR;
using Microsoft.JSInterop;
using EventCode = Galdelin.Kiosk.Data.Enums.EventCode;

namespace Galdelin.Kiosk.Tests.Shell;

/// <summary>
/// The health watchers AddBlazorServices registers, taken from the program's services (a host
/// without a window, whose health service never starts): each is started on its own and stopped
/// again, and nothing reaches the health service's restarts.
/// </summary>
public class HealthWatchersTests
{
    private static WebApplication BuildKiosk(string root) => Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()));

    /// <summary>A window's JS runtime: the script takes the watchdog's registration, or is missing.</summary>
    private sealed class WindowScript(bool missing) : IJSRuntime
    {
        public readonly List<object[]> Registrations = [];

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args)
        {
            if (missing)
                throw new JSException($"Could not find '{identifier}' ('{identifier}' was undefined).");
            Assert.Equal("registerWatchdogInstance", identifier);
            Registrations.Add(args);
            return default;
        }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) =>
            InvokeAsync<TValue>(identifier, args);
    }

    [Fact]
    public async Task Frontend_watchdog_keeps_quiet_about_a_beating_window_and_reports_a_silent_one_at_its_first_check()
    {
        await using WebApplication app = BuildKiosk(TestPaths.NewRoot());
        var watchdog = app.Services.GetRequiredService<IFrontendWatchdogExtended>();
        var occurred = new List<string>();
        var detected = new List<string>();
        watchdog.OnFreezeOccurred += key => { lock (occurred) occurred.Add(key); return Task.CompletedTask; };
        watchdog.OnFreezeDetected += key => { lock (detected) detected.Add(key); return Task.CompletedTask; };
        var main = new WindowScript(false);
        var player = new WindowScript(false);
        var closed = new WindowScript(false);

        var loop = app.Services.GetRequiredService<FrontendWatchdog>();
        await loop.StartAsync(CancellationToken.None);
        try
        {
            await watchdog.RegisterWindowAsync("MainWindow", main);
            await watchdog.RegisterWindowAsync("AdvertisementPlayerWindow", player);
            await watchdog.RegisterWindowAsync("ServiceWindow", closed);
            // A page whose script is missing is not registered, so its silence is never counted.
            await watchdog.RegisterWindowAsync("BrokenWindow", new WindowScript(true));
            await watchdog.UnregisterWindowAsync("ServiceWindow");
            object[] registration = Assert.Single(main.Registrations);
            Assert.Equal(("MainWindow", 60000), (registration[1], registration[2]));
            var mainBeat = (DotNetObjectReference<FrontendWatchdog>)registration[0];

            // The main window's script beats through the reference it was given; the player's is
            // silent from its registration on. The first check runs 63 s after the start.
            var watch = Stopwatch.StartNew();
            while (occurred.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(75))
            {
                await mainBeat.Value.FrontendHeartbeat("MainWindow");
                await Task.Delay(TimeSpan.FromSeconds(5));
            }

            lock (occurred) Assert.Equal(["AdvertisementPlayerWindow"], occurred);
            Assert.Empty(detected);
        }
        finally
        {
            await loop.StopAsync(CancellationToken.None);
        }
    }

    /// <summary>
    /// Kestrel's event source as the interceptor finds it (by its name), with its heartbeat-slow
    /// event; a Guid of its own, since a second source under Kestrel's Guid is not enabled once
    /// Kestrel's own exists in the process.
    /// </summary>
    [EventSource(Name = "Microsoft-AspNetCore-Server-Kestrel", Guid = "5b5e0b6c-0d3e-4f4e-9a61-3f0c2a7d1e11")]
    private sealed class KestrelEvents : EventSource
    {
        [Event(22, Level = EventLevel.Warning)]
        public void HeartbeatSlow(string now, string heartbeatDuration, string interval) => WriteEvent(22, now, heartbeatDuration, interval);
    }

    private sealed class SlowBeatCounter : IHealthService
    {
        public int SlowBeats;
        public void CircuitOpened() { }
        public void CircuitClosed() { }
        public Task OnHeartbeatSlow() { Interlocked.Increment(ref SlowBeats); return Task.CompletedTask; }
    }

    [Fact]
    public async Task Kestrel_heartbeat_interceptor_hands_on_beats_over_its_threshold_and_takes_an_unreadable_one_as_slow()
    {
        await using WebApplication app = BuildKiosk(TestPaths.NewRoot());
        Assert.NotNull(app.Services.GetRequiredService<KestrelHeartbeatInterceptor>());
        // The program's interceptor, with a health service that only counts what reaches it (the
        // program's own would restart the process).
        var health = new SlowBeatCounter();
        using var interceptor = ActivatorUtilities.CreateInstance<KestrelHeartbeatInterceptor>(app.Services, (IHealthService)health);
        await interceptor.StartAsync(CancellationToken.None);
        using var kestrel = new KestrelEvents();
        try
        {
            // The threshold is 1 to 70 % over the one-second beat.
            kestrel.HeartbeatSlow("now", "00:00:01.005", "00:00:01");
            await Task.Delay(1000);
            Assert.Equal(0, health.SlowBeats);

            kestrel.HeartbeatSlow("now", "00:00:03", "00:00:01");
            await PaymentsStartTests.Until(() => health.SlowBeats == 1, "a 3 s beat reaches the health service", 10);
            // Unreadable: counted as just over the threshold, after the five seconds the loop rests.
            kestrel.HeartbeatSlow("now", "a while", "00:00:01");
            await PaymentsStartTests.Until(() => health.SlowBeats == 2, "an unreadable beat reaches the health service", 15);
        }
        finally
        {
            await interceptor.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task Disk_space_watcher_stops_payments_when_the_temp_disk_runs_short_and_lets_them_go_on_once_it_has_room()
    {
        string root = TestPaths.NewRoot();
        await using WebApplication app = BuildKiosk(root);
        var watcher = app.Services.GetRequiredService<DiskSpaceWatcher>();
        var receiver = app.Services.GetRequiredService<IPaymentsReceiver>();
        List<EventCode> Events()
        {
            using var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
            return context.EventLogs.Where(e => e.Source == Data.Enums.EventSource.WEB && (e.Type == EventCode.ERROR_OUT_OF_SPACE || e.Type == EventCode.INFO_RETURN_TO_WORK))
                .OrderBy(e => e.Id).Select(e => e.Type).ToList();
        }
        string small = Directory.CreateDirectory(Path.Combine(root, "small-tmp")).FullName;
        string tmpDir = Environment.GetEnvironmentVariable("TMPDIR");
        Run("mount", $"-t tmpfs -o size=40m tmpfs {small}");
        try
        {
            Environment.SetEnvironmentVariable("TMPDIR", small);

            // 40 MB free on the temp folder's disk: under the 50 MB the watcher allows.
            await watcher.StartAsync(CancellationToken.None);
            await PaymentsStartTests.Until(() => Events().Count == 1, "the first check finds the disk short and logs it", 10);
            await watcher.StopAsync(CancellationToken.None);
            Assert.Equal(EventCode.ERROR_OUT_OF_SPACE, Events()[0]);
            Assert.True(watcher.HasError && watcher.HasWarning);
            Assert.Contains(watcher.Disks, d => d.Name == small);
            Assert.True(receiver.ErrorType.HasFlag(PR_ERROR_TYPE.PR_ERROR_LACK_DISKSPACE));
            Assert.Equal(PrState.PR_ERROR, receiver.State);

            // 100 MB: enough to work, still under the 500 MB warning.
            Run("mount", $"-o remount,size=100m {small}");
            await watcher.StartAsync(CancellationToken.None);
            await PaymentsStartTests.Until(() => Events().Count == 2, "the next check finds room again and logs it", 10);
            await watcher.StopAsync(CancellationToken.None);
            Assert.Equal(EventCode.INFO_RETURN_TO_WORK, Events()[1]);
            Assert.True(!watcher.HasError && watcher.HasWarning);
            Assert.False(receiver.ErrorType.HasFlag(PR_ERROR_TYPE.PR_ERROR_LACK_DISKSPACE));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", tmpDir);
            await watcher.StopAsync(CancellationToken.None);
            Run("umount", small);
        }
    }

    private static void Run(string command, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardError = true });
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{command} {arguments}: {error}");
    }
}
