/*
 * Raw port to a printer that opens, closes, sends commands and reads replies within a timeout.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterPort : IDisposable
    {
        bool IsOpen { get; }
        string PortName { get; set; }
        int ReadWriteTimeout { get; set; }

        bool OpenPort();
        void ClosePort();
        /// <summary>
        /// data defaults to null, so a command can be sent on its own.
        /// </summary>
        void SendCommand(byte[] command, byte[] data = null);
        int ReadResponse(byte[] buffer, int offset, int count);
    }
}
