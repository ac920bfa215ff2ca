/*
 * Registers and unregisters a COM server library with Windows' regsvr32, silently; true when
 * regsvr32 exits with 0. PosPaymentManager calls it only on Windows.
 */
using System.Diagnostics;

namespace DeviceManager.Pos;

public static class ComAssemblyManager
{
    public static bool Register(string path) => RunRegsvr32($"/s \"{path}\"");

    public static bool Unregister(string path) => RunRegsvr32($"/u /s \"{path}\"");

    private static bool RunRegsvr32(string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo("regsvr32.exe", arguments) { UseShellExecute = false });
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
