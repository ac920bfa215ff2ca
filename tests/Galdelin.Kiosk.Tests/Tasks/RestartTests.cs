using System.Diagnostics;
using Galdelin.Kiosk.Utilities;
using Galdelin.KioskConsts.PathData;
using Interfaces;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// A restart as the dispatcher carries it out once the host has stopped: RestartHelper starts the
/// restarter beside the program (Executables/Restarter), which starts the kiosk program again.
/// </summary>
public class RestartTests
{
    [Fact]
    public async Task Restart_starts_the_restarter_which_starts_the_program_again()
    {
        string root = TestPaths.NewRoot();
        // The relaunched program gets the test's folders through its environment (the restarter
        // passes its own on): "--A:B=v" becomes A__B=v.
        var settings = TestPaths.Args(root, TestPaths.FreeUrl())
            .Select(a => a[2..].Split('=', 2)).ToDictionary(p => p[0].Replace(":", "__"), p => p[1]);
        foreach (var (name, value) in settings)
            Environment.SetEnvironmentVariable(name, value);
        try
        {
            RestartHelper.RunRestartWatcher(1, ExitReason.Restart);
        }
        finally
        {
            foreach (string name in settings.Keys)
                Environment.SetEnvironmentVariable(name, null);
        }

        // The relaunched program's first log; the program is the last started with the test's
        // folders in its environment (the restarter passes them on).
        string logs = Path.Combine(root, "logs");
        string[] started = [];
        for (int i = 0; i < 600 && started.Length == 0; i++)
        {
            await Task.Delay(100);
            started = Directory.Exists(logs) ? Directory.GetFiles(logs, "app-*.log") : [];
        }
        Assert.Single(started);
        int pid = Process.GetProcesses().Where(p =>
        {
            try { return File.ReadAllText($"/proc/{p.Id}/environ").Contains($"KioskApplication__LogPath={root}/logs/"); }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }).OrderBy(p => p.StartTime).Last().Id;
        Assert.NotEqual(Environment.ProcessId, pid);
        try
        {
            Process.GetProcessById(pid).Kill(entireProcessTree: true);
        }
        catch (ArgumentException)
        {
            // It has already ended (no display for its window here).
        }
    }

    [Fact]
    public async Task Restart_after_an_update_runs_the_start_script_which_names_the_new_version()
    {
        // The start script as the update left it: its "cd" line names the new version's folder,
        // whose program here only writes down where it started.
        string version = Directory.CreateDirectory(Path.Combine(TestPaths.NewRoot(), "2.1.0.5")).FullName;
        Directory.CreateDirectory(Path.GetDirectoryName(PathHelper.StartScriptPath));
        File.WriteAllText(PathHelper.StartScriptPath, $"#!/bin/bash\ncd {version}\npwd > started\n");

        RestartHelper.RunRestartWatcher(1, ExitReason.RestartAfterUpdate);

        string started = Path.Combine(version, "started");
        for (int i = 0; i < 100 && !(File.Exists(started) && File.ReadAllText(started).EndsWith('\n')); i++)
            await Task.Delay(100);
        Assert.Equal(version, File.ReadAllText(started).Trim());
    }
}
