/*
 * Sends carriage-return-terminated text commands to a modem over a serial port and reads back
 * whatever reply text has already arrived.
 */
using System.IO.Ports;
using System;

namespace Galdelin.Kiosk.Modules.Connection.Extensions
{
    internal static class SerialPortExtensions
    {
        public static void SendCommand(this SerialPort port, string command)
        {
            // The caller passes the bare command; the carriage return is appended here as its
            // terminator.
            port.Write(command + "\r");
        }

        public static string ReadResponse(this SerialPort port)
        {

            // ReadExisting returns only what is already received, without waiting, so it may be
            // empty.
            return port.ReadExisting();
        }

        public static string ReadResponse(this SerialPort port, TimeSpan timeout)
        {
            var originalTimeout = port.ReadTimeout;
            return port.ReadExisting();
        }

        public static string ReadCommandResponse(this SerialPort port, string command)
        {
            port.SendCommand(command);
            // Wait (up to the port's ReadTimeout) for the modem to start answering, then take the rest.
            var first = (char)port.ReadChar();
            return first + port.ReadResponse();
        }
    }
}
