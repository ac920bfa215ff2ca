/*
 * STAND-IN device runner: dotnet run --project stubs/ValidatorDevice -- <protocol> <port>
 * (protocol: cashcode, jcm, nv9, smartpayout, cashflow; port: the path the kiosk's settings name,
 * under /dev/ so that the drivers' port fixer takes it, e.g. /dev/ttyS90). It makes the port with
 * socat, answers the driver, and reads commands from the FIFO <port>.ctl, one a line:
 * "insert 50", "insert 100", "reject" (a note the device does not recognise) or "quit".
 */
using System.Runtime.InteropServices;
using ValidatorDevice;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: ValidatorDevice <cashcode|jcm|nv9|smartpayout|cashflow> <port, e.g. /dev/ttyS90>");
    return 2;
}

using var device = Device.Create(args[0]);
device.Report = Console.WriteLine;
device.Start(args[1]);
AppDomain.CurrentDomain.ProcessExit += (_, _) => device.Dispose();

string control = args[1] + ".ctl";
File.Delete(control);
if (Fifo.mkfifo(control, Convert.ToUInt32("666", 8)) != 0)
{
    Console.Error.WriteLine($"cannot make {control}");
    return 1;
}
Console.WriteLine($"{args[0]} validator stand-in on {args[1]}; commands: echo 'insert 50' > {control}");

while (true)
{
    using var reader = new StreamReader(control);
    string line;
    while ((line = reader.ReadLine()) != null)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            continue;
        }
        switch (words[0])
        {
            case "insert" when words.Length == 2 && int.TryParse(words[1], out int value):
                device.Insert(value);
                break;
            case "reject":
                device.InsertRejected();
                break;
            case "quit":
                File.Delete(control);
                return 0;
            default:
                Console.WriteLine($"unknown command '{line}'");
                break;
        }
    }
}

internal static class Fifo
{
    [DllImport("libc", SetLastError = true)]
    internal static extern int mkfifo(string path, uint mode);
}
