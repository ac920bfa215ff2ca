/*
 * Returns a per-machine identifier for the current OS. On Windows this is
 * Win32Helper.WindowsProductKey, on Linux the machine-id, and on any other OS an empty string.
 */
using System.Runtime.InteropServices;
using Utilities;

namespace Galdelin.Kiosk.Utilities;

public class OsHelper

{
    public static string GetSystemSerial()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Win32Helper.WindowsProductKey;
        }
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return LinuxHelper.GetMachineId();
        }

        return string.Empty;
    }
}
