/*
 * The name and baud rate at which a modem's serial port answered, kept so the port can be opened
 * again without probing.
 */
namespace Galdelin.Kiosk.Modules.Connection.Data.WinData;

public class SerialPortData
{
    public string PortName { get; set; }
    public int BaudRate { get; set; }
}
