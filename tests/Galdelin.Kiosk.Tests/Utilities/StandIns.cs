using System.Runtime.CompilerServices;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// Puts stubs/bin first on PATH for the whole test run, so that no test powers off, reboots or
/// sets the clock of the machine: the stand-ins only append their command line to Log.
/// </summary>
public static class StandIns
{
    public static readonly string Log = Path.Combine(Path.GetTempPath(), $"kiosk-standins-{Environment.ProcessId}.log");

    [ModuleInitializer]
    internal static void PutFirstOnPath()
    {
        string dir = AppContext.BaseDirectory;
        while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs", "bin")))
            dir = Path.GetDirectoryName(dir);
        if (dir == null)
            throw new InvalidOperationException("stubs/bin not found above " + AppContext.BaseDirectory);
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("KIOSK_STANDIN_LOG", Log);
    }

    public static string[] Lines() => File.Exists(Log) ? File.ReadAllLines(Log) : [];
}
