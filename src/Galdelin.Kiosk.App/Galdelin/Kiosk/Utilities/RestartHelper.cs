/*
 * Starts and controls the external restarter process, and prepares the system for a delayed start.
 * RunDelayStart first brings back the desktop shell, Explorer on Windows or the sddm service on
 * Linux. It then either pauses a running watchdog, detected through its named global mutex, or
 * falls back to a restarter with a 30-minute timeout. RunRestartWatcher builds the restarter
 * command line for each OS.
 */
using Serilog;
using ILogger = Serilog.ILogger;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces;

namespace Galdelin.Kiosk.Utilities;

public static class RestartHelper
{
    private static readonly Guid WatchdogGuid = new("40fd9c7b-ef17-42f7-97d3-7e0e6f3e1c26");
    /// <summary>
    /// The watchdog owns a mutex with this name. Opening it is the only presence test used here.
    /// </summary>
    private static string WatchDogMutexName = $"Global\\App-{WatchdogGuid}";
    private static ILogger Logger = Serilog.Log.ForContext(typeof(RestartHelper));

    private static string ExecutablesPath => Path.Combine(AppContext.BaseDirectory, "Executables/Restarter");

    private static string ExecutableFileName
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return "RestarterApp.exe";
            else return "RestarterApp.dll";
        }
    }

    private static string RestarterFullPath => Path.Combine(ExecutablesPath, ExecutableFileName);

    public static void RunRestartWatcher(int startTimeout, ExitReason? exitCode = null)
    {
        // The timeout and the enum name become two arguments, for example "5 Restart". A null
        // exitCode leaves only the timeout followed by a space. After an update the start script,
        // whose "cd" line now names the new version, comes third: the restarter runs it.
        string args = exitCode == ExitReason.RestartAfterUpdate
            ? $"{startTimeout} {exitCode} \"{Galdelin.KioskConsts.PathData.PathHelper.StartScriptPath}\""
            : $"{startTimeout} {exitCode}";

        var startInfo = new ProcessStartInfo
        {
            FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RestarterFullPath : "dotnet",
            Arguments = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? args : $"\"{RestarterFullPath}\" {args}",
            UseShellExecute = false,
            CreateNoWindow = false,
        };

        using var process = Process.Start(startInfo);

        if (process == null)
        {
            Logger.Information($"Не вдалося запустити процес рестартера.");
            return;
        }
        Logger.Information($"Процес запущено, PID={process.Id}");
        // The one-second wait only tells whether the restarter exited at once. It is logged either
        // way and nothing is retried.
        if (process.WaitForExit(1000))
        {
            Logger.Information($"Процес завершений занато швидко.");
        }
        else
        {
            Logger.Information($"Процес працює.");
        }
    }

    public static void RunExplorer()
    {
        // Relies on the Windows windir variable, so it is only called on the Windows path.
        string windowsDir = Environment.GetEnvironmentVariable("windir");
        Process.Start(Path.Combine(windowsDir, "explorer.exe"));
    }

    public static bool HasActiveExplorerProcess()
    {
        return IsProcessRunning("explorer");
    }

    public static bool IsProcessRunning(string processName)
    {
        var processes = Process.GetProcessesByName(processName);
        return processes.Length > 0;
    }

    public static void RunDelayStart()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            if (!HasActiveExplorerProcess())
            {
                Logger.Information("В системі не запущено процес Explorer, Запускаємо Explorer.");
                RunExplorer();
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            CmdCommand.RunSudoWithPipeAsync("systemctl start sddm", "<sudo-password>").WaitTask();
        }

        // На випадок оновлення, бо оновлення робиться через watchdog
        if (HasActiveWatchDogInstance())
        {
            try
            {
                Logger.Information("В системі запущено WatchDog, ставимо його на паузу 30хв.");
                var watchdogService = DependencyManager.Resolve<IWatchdogService>();
                if (watchdogService != null)
                {
                    watchdogService.PauseWatchdogAsync().WaitTask();
                    return;
                }

                // A null service or a failed pause falls through to the restarter below, so one of
                // the two delay mechanisms still runs.
                Logger.Information("Не вдалося відправити команду паузи WatchDog.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Помилка при спробі поставити WatchDog на паузу.");
            }
        }

        try
        {
            Logger.Information("В системі не запущено запущено WatchDog, запускаємо RestartWatcher на 30хв.");
            // 1800 seconds gives the 30-minute delay.
            RunRestartWatcher(1800, ExitReason.ShutdownWithDelayStart);
        }
        catch (Exception e)
        {
            Logger.Error(e, e.Message);
        }
    }

    public static void StopDelayRestart()
    {
        try
        {
            if (IsProcessRunning("RestarterApp"))
            {
                Logger.Information("В системі запущено RestartHelper. Зупиняємо процес...");
                // Kills every process with this name. Any failure is logged and not rethrown.
                var restarterProcesses = Process.GetProcessesByName("RestarterApp");
                if (restarterProcesses is null || !restarterProcesses.Any())
                {
                    return;
                }

                foreach (var process in restarterProcesses)
                {
                    process?.Kill();
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, e.Message);
        }
    }

    private static bool HasActiveWatchDogInstance()
    {
        try
        {
            // Opening the mutex proves that the watchdog holds it. The handle is closed at once so
            // this process does not keep it alive.
            var mutex = Mutex.OpenExisting(WatchDogMutexName);
            mutex.Close();
            return true;
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            return false;
        }
    }
}
