using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.PrinterTypes;

namespace Galdelin.Kiosk.Tests.Printers;

/// <summary>The serial printers' port (COMPrinter) against the serial printer stand-in.</summary>
public class SerialPortTests
{
    [Fact]
    public void Port_reports_a_missing_device_and_refuses_reads_while_closed()
    {
        using IPrinterPort port = new COMPrinter { PortName = "/dev/ttyNoSuchPrinter" };
        Assert.False(port.OpenPort());
        Assert.False(port.IsOpen);
        port.SendCommand(PrinterCommands.LF);
        var error = Assert.Throws<PrinterException>(() => port.ReadResponse(new byte[1], 0, 1));
        Assert.Equal(StatusCode.CLOSE_PORT, error.StatusCode);
    }

    [Fact]
    public void Read_returns_what_came_before_the_timeout()
    {
        using var standIn = new SerialPrinterStandIn(TestPaths.NewRoot());
        using IPrinterPort port = new COMPrinter { PortName = standIn.Port, ReadWriteTimeout = 300 };
        Assert.True(port.OpenPort());
        port.SendCommand(PrinterCommands.DLE_EOT_n, [4]);
        var buffer = new byte[10];
        Assert.Equal(1, port.ReadResponse(buffer, 0, buffer.Length));
    }
}
