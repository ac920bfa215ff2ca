/*
 * Prepares a serial port before it is opened and closes one without letting a dead device hang or
 * throw. On Linux Execute clears CLOCAL on the device (SerialPortFixerLinux), so that a lost
 * carrier is noticed; elsewhere there is nothing to change.
 */
using System.IO.Ports;

namespace Galdelin.Kiosk.Utilities;

public static class SerialPortFixer
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(SerialPortFixer));

    public static void Execute(string portName)
    {
        if (!OperatingSystem.IsLinux())
            return;
        using var fixer = new SerialPortFixerLinux(portName);
    }

    /// <summary>
    /// Drops pending data, closes and disposes the port; errors of a port that is already gone are
    /// only logged.
    /// </summary>
    public static void SafeDisconnect(SerialPort port)
    {
        if (port is null)
            return;
        try
        {
            if (port.IsOpen)
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "{Port}: {Message}", port.PortName, ex.Message);
        }
        try
        {
            port.Close();
            port.Dispose();
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "{Port}: {Message}", port.PortName, ex.Message);
        }
    }
}
