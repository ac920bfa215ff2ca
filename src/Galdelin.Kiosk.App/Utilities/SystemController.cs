/*
 * Asks the operating system to reboot, power off, log off, suspend or hibernate, or restarts the
 * kiosk process alone (ProcessRestart). On Linux it runs
 * systemctl (loginctl for log-off) through `sudo -n`; quick adds -f to reboot and power-off, so
 * they do not wait for services to stop. On Windows it calls ExitWindowsEx with the shutdown
 * privilege (quick forces applications closed) or SetSuspendState.
 */
using System.Runtime.InteropServices;
using Galdelin.Kiosk.Utilities.Common;

namespace Utilities;

public static class SystemController
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(SystemController));

    private const int EWX_FORCE = 0x04;
    private const int EWX_FORCEIFHUNG = 0x10;
    private const int SE_PRIVILEGE_ENABLED = 0x02;
    private const int TOKEN_QUERY = 0x08;
    private const int TOKEN_ADJUST_PRIVILEGES = 0x20;

    public static void ExitSystem(RestartOptions option = RestartOptions.Reboot, bool quick = false)
    {
        Logger.Information("ExitSystem: {Option}, quick: {Quick}", option, quick);
        if (option == RestartOptions.ProcessRestart)
            RestartProcess(quick);
        else if (OperatingSystem.IsLinux())
            ExitLinux(option, quick);
        else if (OperatingSystem.IsWindows())
            ExitWindows(option, quick);
    }

    /// <summary>
    /// The kiosk's restarter starts the app again, as after the dispatcher's Restart, and this
    /// process ends: at once when quick (a hung shutdown is not waited for), else through a normal
    /// exit.
    /// </summary>
    private static void RestartProcess(bool quick)
    {
        try
        {
            Galdelin.Kiosk.Utilities.RestartHelper.RunRestartWatcher(5, global::Interfaces.ExitReason.Restart);
        }
        catch (Exception e)
        {
            Logger.Error(e, "ExitSystem: the restarter did not start");
        }
        if (quick)
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        else
            Environment.Exit(0);
    }

    private static void ExitLinux(RestartOptions option, bool quick)
    {
        string force = quick ? " -f" : string.Empty;
        string? command = option switch
        {
            RestartOptions.Reboot => "systemctl reboot" + force,
            RestartOptions.ShutDown or RestartOptions.PowerOff => "systemctl poweroff" + force,
            RestartOptions.Suspend => "systemctl suspend",
            RestartOptions.Hibernate => "systemctl hibernate",
            RestartOptions.LogOff => $"loginctl terminate-user {Environment.UserName}",
            _ => null
        };
        if (command is null)
        {
            Logger.Warning("ExitSystem: {Option} is not supported", option);
            return;
        }
        if (!BashHelper.RunCommand("sudo -n " + command))
            Logger.Error("ExitSystem: '{Command}' failed", command);
    }

    private static void ExitWindows(RestartOptions option, bool quick)
    {
        if (option is RestartOptions.Suspend or RestartOptions.Hibernate)
        {
            SetSuspendState(option == RestartOptions.Hibernate, quick, false);
            return;
        }

        if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
        {
            var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1 };
            privileges.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Privileges.pLuid))
                AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
        }

        if (!ExitWindowsEx((int)option | (quick ? EWX_FORCE : EWX_FORCEIFHUNG), 0))
            Logger.Error("ExitWindowsEx failed: {Error}", Marshal.GetLastWin32Error());
    }

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool LookupPrivilegeValue(string? systemName, string name, out LUID luid);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TOKEN_PRIVILEGES newState,
        int bufferLength, IntPtr previousState, IntPtr returnLength);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ExitWindowsEx(int flags, int reason);

    [DllImport("powrprof.dll", SetLastError = true)]
    private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
}
