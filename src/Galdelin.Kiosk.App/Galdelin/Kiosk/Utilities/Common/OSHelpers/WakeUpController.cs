/*
 * Sets the time at which the computer wakes up from suspend, hibernation or power-off: on Linux
 * the RTC alarm with `rtcwake -m no` through `sudo -n`, on Windows a waitable timer that resumes
 * the system (kept open for the life of the process).
 */
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.Utilities.Common.OSHelpers;

public static class WakeUpController
{
    private static IntPtr _timer;

    public static bool SetWakeUpTime(DateTime time)
    {
        if (OperatingSystem.IsLinux())
            return BashHelper.RunCommand($"sudo -n rtcwake -m no -t {new DateTimeOffset(time).ToUnixTimeSeconds()}");

        if (OperatingSystem.IsWindows())
        {
            if (_timer == IntPtr.Zero)
                _timer = CreateWaitableTimer(IntPtr.Zero, true, "Galdelin.Kiosk.WakeUp");
            long dueTime = time.ToFileTime();
            return SetWaitableTimer(_timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, true);
        }

        return false;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateWaitableTimer(IntPtr timerAttributes, bool manualReset, string timerName);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetWaitableTimer(IntPtr timer, ref long dueTime, int period, IntPtr completionRoutine,
        IntPtr argToCompletionRoutine, bool resume);
}
