/*
 * Lists the Linux files the installer places at start-up: shell scripts for /usr/local/bin and the
 * watchdog's systemd unit names.
 */
namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

/// <summary>
/// Скрипти та systemd-одиниці для Linux, що встановлюються під час старту.
/// </summary>
public static class LinuxScripts
{
    /// <summary>
    /// Assigned to each ScriptData.ScriptContent; the installer resolves script sources from
    /// AppContext.BaseDirectory instead.
    /// </summary>
    private const string LinuxScriptPath = "/Scripts/Linux";
    /// <summary>
    /// Used by the installer to remove the unit, to check whether it exists, and to match the
    /// process's cgroup path.
    /// </summary>
    public const string LegacyStartxServiceFileName = "startx.service";

    /// <summary>
    /// The install loop copies only what this sequence yields, which is DotnetWatchdog alone; a new
    /// array is built on every read.
    /// </summary>
    public static IEnumerable<ScriptData> AllScripts
    {
        get
        {
            return new[]
            {
                DotnetWatchdog
            };
        }
    }

    public static readonly ScriptData MapTouchscreens = new()
    {
        FileName = "map-touchscreens.sh",
        Path = "/usr/local/bin/",
        ScriptContent = LinuxScriptPath
    };

    public static readonly ScriptData SetupMonitors = new()
    {
        FileName = "setup-monitors.sh",
        Path = "/usr/local/bin/",
        ScriptContent = LinuxScriptPath
    };

    public static readonly ScriptData DotnetWatchdog = new()
    {
        FileName = "dotnet-watchdog.sh",
        Path = "/usr/local/bin/",
        ScriptContent = LinuxScriptPath
    };

    /// <summary>
    /// Systemd service and timer units for the watchdog, installed under /etc/systemd/system/.
    /// </summary>
    public static readonly SystemdServiceData WatchdogSystemd = new()
    {
        ServiceFileName = "dotnet-watchdog.service",
        TimerFileName = "dotnet-watchdog.timer",
    };
}
