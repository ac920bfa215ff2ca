/*
 * Declares the Win32 SYSTEMTIME layout with a kernel32 SetSystemTime import, and switches the
 * machine time zone by running tzutil and then dropping .NET's cached time-zone data.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.Processing;
public class Win32
{
    /// <summary>
    /// The eight 16-bit fields follow the order SetSystemTime reads them in, so reordering or
    /// widening any field breaks the marshalled layout.
    /// </summary>
    public struct SYSTEMTIME
    {
        public short year;
        public short month;
        public short dayOfWeek;
        public short day;
        public short hour;
        public short minute;
        public short second;
        public short milliseconds;
    }

    [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
    public static extern bool SetSystemTime(ref SYSTEMTIME systemTime);

    public static void SetSystemTimeZone(string timeZoneId)
    {
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName = "tzutil.exe",
            ArgumentList = { "/s", timeZoneId },
            UseShellExecute = false,
            CreateNoWindow = true
        });

        if (process != null)
        {
            process.WaitForExit();
            // Clear .NET's cached info since we've changed the time zone
            // outside the cache.
            TimeZoneInfo.ClearCachedData();
        }
    }
}
