using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Modules.StartTasks.AfterStart;
using Galdelin.Kiosk.Modules.StartTasks.AfterStartTasks;
using Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;
using Galdelin.Kiosk.Tests.Utilities;
using Galdelin.KioskConsts.PathData;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The after-start runner with the start tasks that need no other area's services: the script
/// installer (its root steps reach the sudo stand-in of stubs/bin) and the log cleaner. The
/// installer's one-time mark lives in the kiosk's local storage, shared by the process.
/// </summary>
[Collection("Utilities host")]
public class StartTasksTests
{
    private const string XwrapperMark = "ScriptInstallerTask.XwrapperConfig";

    private static AfterStartRunner Runner()
    {
        // The first start in the process fixes the paths (the log cleaner's folder among them).
        Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        IServiceProvider provider = new ServiceCollection().AddLogging().AddSettings().AddLocalStorage()
            .AddSingleton<IAfterStartTask, CultureConfigurator>()
            .AddSingleton<IAsyncAfterStartTask, CleanLogFiles>()
            .AddSingleton<IAsyncAfterStartTask, ScriptInstallerTask>()
            .BuildServiceProvider();
        return new AfterStartRunner(NullLogger<AfterStartRunner>.Instance, provider);
    }

    /// <summary>
    /// Runs the start tasks and returns the stand-ins' lines logged from then until the
    /// installer's last step (Xwrapper.config, written while its mark is not stored).
    /// </summary>
    private static async Task<string[]> RunUntilXwrapperAsync()
    {
        StorageManager storage = StorageManagerContainer.StorageManager;
        storage.Storage.AfterStart.CompletedSingleRunTasks.Remove(XwrapperMark);
        int before = StandIns.Lines().Length;
        try
        {
            Runner().RunAfterStartTasks();
            for (int i = 0; i < 200 && !StandIns.Lines().Skip(before).Any(l => l.Contains("/etc/X11/Xwrapper.config")); i++)
                await Task.Delay(100);
            Assert.True(storage.Storage.AfterStart.CompletedSingleRunTasks.ContainsKey(XwrapperMark));
            return StandIns.Lines().Skip(before).ToArray();
        }
        finally
        {
            storage.Storage.AfterStart.CompletedSingleRunTasks.Remove(XwrapperMark);
            storage.Save();
        }
    }

    [Fact]
    public async Task A_script_missing_beside_the_program_keeps_the_watchdog_units_out_but_not_the_writeback_config()
    {
        string script = Path.Combine(AppContext.BaseDirectory, "Scripts", "Linux", "dotnet-watchdog.sh");
        File.Move(script, script + ".away");
        try
        {
            string[] lines = await RunUntilXwrapperAsync();

            Assert.DoesNotContain(lines, l => l.Contains("dotnet-watchdog"));
            Assert.Contains(lines, l => l.EndsWith("sysctl -p /etc/sysctl.d/90-kiosk-writeback.conf"));
        }
        finally
        {
            File.Move(script + ".away", script);
        }
    }

    [Fact]
    public void Writeback_keys_replace_their_lines_in_place_and_the_missing_ones_join_their_section()
    {
        string existing = "# admin\n[Journal]\nStorage=volatile\nStorage=auto\nMaxUse=50M\n\n[Other]\nA=1\n";
        string desired = "[Journal]\nStorage=persistent\nSyncIntervalSec=5s\n";

        Assert.Equal("# admin\n[Journal]\nStorage=persistent\nMaxUse=50M\n\nSyncIntervalSec=5s\n[Other]\nA=1\n",
            DiskWritebackConfig.MergeKeys(existing, desired));
        // A file without the section gets it at its end; keys without a section go before any.
        Assert.Equal("A=1\n[Journal]\nStorage=persistent\nSyncIntervalSec=5s\n", DiskWritebackConfig.MergeKeys("A=1\n", desired));
        Assert.Equal("vm.x = 5\n[S]\nvm.x=1\n", DiskWritebackConfig.MergeKeys("vm.x=9\n[S]\nvm.x=1\n", "vm.x = 5\n"));
    }
}

/// <summary>
/// The start tasks as the program's start runs them (AddStartTasks, Program.StartAsync, with the
/// window): it reads kiosk.db, whose key comes from the certificate store, so it runs in the
/// store's collection.
/// </summary>
[Collection(Galdelin.Kiosk.Tests.Services.CertificateStoreCollection.Name)]
public class StartTasksStartTests
{
    [Fact]
    public async Task Program_start_checks_the_hardware_runs_the_start_tasks_and_installs_the_watchdog_units()
    {
        string root = TestPaths.NewRoot();
        var (window, calls) = AdPlayerTests.TwoMonitorWindow.Create();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()), () => window);
        string oldLog = Path.Combine(PathHelper.LogPath, "app-1-20200101.log");
        File.WriteAllText(oldLog, "old");
        File.SetLastWriteTimeUtc(oldLog, DateTime.UtcNow.AddYears(-3));
        int before = StandIns.Lines().Length;
        // The environment task writes its block into the user's shell profile: the test's own.
        string home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", root);
        File.WriteAllText(Path.Combine(root, ".bashrc"), "# the user's\n");
        try
        {
            await Program.StartAsync(app);
            for (int i = 0; i < 200 && !StandIns.Lines().Skip(before).Any(l => l.EndsWith("systemctl enable --now dotnet-watchdog.timer")); i++)
                await Task.Delay(100);
            string[] lines = StandIns.Lines().Skip(before).ToArray();

            // The hardware check recorded the machine; the display check asked the window for its
            // monitors (its event-log entry waits on the events sender of the payments' area).
            await using (var context = await app.Services.GetRequiredService<Galdelin.Kiosk.Data.Repository.Context.Factory.IKioskDbContextFactory>().CreateDbContextAsync())
            {
                Assert.Contains(context.KioskDevices.ToList(), d => d.Type == Galdelin.Kiosk.Data.Enums.DeviceType.CPU);
            }
            Assert.Contains("get_Monitors()", calls.Calls);
            Assert.False(File.Exists(oldLog));
            Assert.Contains("GDK_CORE_DEVICE_EVENTS", File.ReadAllText(Path.Combine(root, ".bashrc")));
            Assert.Contains(lines, l => l.StartsWith("sudo ") && l.Contains("cp -f") && l.EndsWith("\"/usr/local/bin/dotnet-watchdog.sh\""));
            Assert.Contains(lines, l => l.EndsWith("chmod +x \"/usr/local/bin/dotnet-watchdog.sh\""));
            Assert.Contains(lines, l => l.EndsWith("\"/etc/systemd/system/dotnet-watchdog.service\""));
            Assert.Contains(lines, l => l.EndsWith("\"/etc/systemd/system/dotnet-watchdog.timer\""));
            Assert.Contains(lines, l => l.EndsWith("systemctl enable --now dotnet-watchdog.timer"));
            Assert.Contains(lines, l => l.EndsWith("sysctl -p /etc/sysctl.d/90-kiosk-writeback.conf"));
            Assert.Contains(lines, l => l.EndsWith("systemctl restart systemd-journald"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            await app.StopAsync();
        }
    }
}
