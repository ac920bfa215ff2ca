/*
 * Opens a Linux serial device through libc and clears the CLOCAL flag in its terminal attributes.
 * All of this happens in the constructor: open the device, read its termios, change the flag,
 * write it back. Each failure throws. Dispose closes the device handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Galdelin.Kiosk.Utilities;
internal class SerialPortFixerLinux : IDisposable
{
    private const int TCSANOW = 0;

    [DllImport("libc.so.6", SetLastError = true)]
    private static extern SafeFileHandle open(string pathname, int flags);

    [DllImport("libc.so.6", SetLastError = true)]
    private static extern int tcgetattr(SafeFileHandle fd, out Termios termios);

    [DllImport("libc.so.6", SetLastError = true)]
    private static extern int tcsetattr(SafeFileHandle fd, int action, ref Termios termios);

    private SafeFileHandle _handle;

    public SerialPortFixerLinux(string portName)
    {
        // Only paths under /dev/ are accepted, for example /dev/ttyUSB0.
        if (string.IsNullOrEmpty(portName) || !portName.StartsWith("/dev/"))
        {
            throw new ArgumentException("Invalid Serial Port", nameof(portName));
        }

        _handle = OpenPort(portName);

        if (_handle.IsInvalid)
        {
            throw new IOException("Failed to open port " + portName);
        }

        try
        {
            InitializeTermios();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    private static SafeFileHandle OpenPort(string portName)
    {
        const int O_RDWR = 0x0002;
        const int O_NOCTTY = 0x0100;
        // Opens the device for reading and writing with O_NOCTTY, so the device does not become
        // this process's controlling terminal.
        return open(portName, O_RDWR | O_NOCTTY);
    }

    private void InitializeTermios()
    {
        if (!GetTermios(out var termios))
        {
            throw new IOException("Failed to get terminal attributes");
        }

        // Only the CLOCAL bit is cleared. The other c_cflag bits read from the device are written
        // back unchanged.
        termios.c_cflag &= ~TermiosConstants.CLOCAL;

        if (!SetTermios(ref termios))
        {
            throw new IOException("Failed to set terminal attributes");
        }
    }

    private bool GetTermios(out Termios termios)
    {
        termios = new Termios();
        return tcgetattr(_handle, out termios) == 0;
    }

    private bool SetTermios(ref Termios termios)
    {
        // TCSANOW makes the change apply immediately, without waiting for pending output.
        return tcsetattr(_handle, TCSANOW, ref termios) == 0;
    }

    public void Dispose()
    {
        // Closing twice is harmless, because the handle is set to null after the first close.
        _handle?.Close();
        _handle = null;
    }

    /// <summary>
    /// Sized as glibc's struct termios (60 bytes on Linux), which tcgetattr fills whole; c_cflag
    /// sits at its offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 60)]
    public struct Termios
    {
        public uint c_cc1 { get; set; }
        public uint c_cc2 { get; set; }
        public uint c_cflag { get; set; }
        public uint c_iflag { get; set; }
        public uint c_lflag { get; set; }
        public uint c_oflag { get; set; }
        public uint c_ispeed { get; set; }
        public uint c_ospeed { get; set; }
    }

    private static class TermiosConstants
    {
        public const uint CLOCAL = 0x00000800;
    }
}
