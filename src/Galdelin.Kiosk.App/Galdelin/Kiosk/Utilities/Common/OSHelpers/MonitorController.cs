/*
 * Switches the screen off and on: on Linux with `xset dpms force off|on` on the current X display,
 * on Windows by broadcasting SC_MONITORPOWER.
 */
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.Utilities.Common.OSHelpers;

public static class MonitorController
{
    private const int HWND_BROADCAST = 0xFFFF;
    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_MONITORPOWER = 0xF170;

    public static void TurnOff() => SetPower(on: false);

    public static void TurnOn() => SetPower(on: true);

    private static void SetPower(bool on)
    {
        if (OperatingSystem.IsLinux())
            BashHelper.RunCommand($"xset dpms force {(on ? "on" : "off")}");
        else if (OperatingSystem.IsWindows())
            PostMessage(HWND_BROADCAST, WM_SYSCOMMAND, SC_MONITORPOWER, on ? -1 : 2);
    }

    [DllImport("user32.dll")]
    private static extern bool PostMessage(int hWnd, int msg, int wParam, int lParam);
}
