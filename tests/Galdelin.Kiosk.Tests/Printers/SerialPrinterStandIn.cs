using System.Diagnostics;

namespace Galdelin.Kiosk.Tests.Printers;

/// <summary>
/// Starts stubs/SerialPrinter/serial_printer.py on a pseudo-terminal of the test's own and reads
/// back what it kept. The test process needs the stand-in's modem-line shim preloaded
/// (LD_PRELOAD, as .ci/run sets it), or the port's DTR/RTS are refused.
/// </summary>
public sealed class SerialPrinterStandIn : IDisposable
{
    private readonly Process _process;

    public string Port { get; }
    public string Output { get; }

    public SerialPrinterStandIn(string root, string model = "0x20")
    {
        Assert.True(File.ReadAllText("/proc/self/maps").Contains("libptymodem"),
            "the serial printer stand-in needs LD_PRELOAD=libptymodem.so (stubs/SerialPrinter, see README)");
        Port = Path.Combine(root, "ttyPrinter");
        Output = Path.Combine(root, "printed.bin");
        string script = Path.Combine(RepoRoot(), "stubs", "SerialPrinter", "serial_printer.py");
        _process = Process.Start(new ProcessStartInfo("python3") { ArgumentList = { script, Port, Output, "--model-id", model } });
        for (int i = 0; i < 100 && !File.Exists(Port); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(File.Exists(Port), "the stand-in did not open its port");
    }

    public byte[] Printed()
    {
        Thread.Sleep(300);
        return File.Exists(Output) ? File.ReadAllBytes(Output) : [];
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }

    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }
}
