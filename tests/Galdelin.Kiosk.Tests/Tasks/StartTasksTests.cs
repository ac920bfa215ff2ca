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
            for (int i = 0; i < 600 && !StandIns.Lines().Skip(before).Any(l => l.Contains("/etc/X11/Xwrapper.config")); i++)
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

    [Fact]
    public void A_missing_writeback_key_stays_in_its_section_when_the_section_ends_with_a_repeated_key()
    {
        string existing = "[Journal]\nStorage=volatile\nStorage=auto\n[Other]\nA=1\n";
        string desired = "[Journal]\nStorage=persistent\nSyncIntervalSec=5s\n";

        Assert.Equal("[Journal]\nStorage=persistent\nSyncIntervalSec=5s\n[Other]\nA=1\n",
            DiskWritebackConfig.MergeKeys(existing, desired));
    }
}
