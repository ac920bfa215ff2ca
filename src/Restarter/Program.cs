/*
 * The kiosk's restarter (Executables/Restarter/RestarterApp), started by RestartHelper.RunRestartWatcher
 * as "<seconds> <ExitReason>" while the kiosk stops: it waits that many seconds (5 for a restart, 1800
 * for the delayed start), then starts the kiosk program of the folder two levels up, with the
 * environment it was given. After an update ("<seconds> RestartAfterUpdate <start script>") it runs
 * the start script instead, whose "cd" line names the version the update downloaded.
 */
using System.Diagnostics;

int seconds = args.Length > 0 && int.TryParse(args[0], out int value) ? value : 5;
string reason = args.Length > 1 ? args[1] : string.Empty;
string startScript = args.Length > 2 ? args[2] : null;
string appDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", ".."));
Console.WriteLine($"RestarterApp: {reason}, the kiosk starts in {seconds} s");
Thread.Sleep(TimeSpan.FromSeconds(seconds));

// After an update, the start script; else on Windows the kiosk is its .exe, elsewhere it runs on
// the dotnet host that runs this one.
var startInfo = startScript != null
    ? new ProcessStartInfo("bash", [startScript])
    : OperatingSystem.IsWindows()
    ? new ProcessStartInfo(Path.Combine(appDirectory, "Galdelin.Kiosk.App.exe"))
    : new ProcessStartInfo(Environment.ProcessPath!, $"\"{Path.Combine(appDirectory, "Galdelin.Kiosk.App.dll")}\"");
startInfo.WorkingDirectory = appDirectory;
startInfo.UseShellExecute = false;
Process process = Process.Start(startInfo)!;
Console.WriteLine($"RestarterApp: the kiosk runs, PID={process.Id}");
