/*
 * Drives a receipt printer over a serial port, holding settings in fields until OpenPort applies
 * them to the SerialPort with 8 data bits, no parity, one stop bit, and DTR and RTS raised.
 * SendCommand joins a command and its optional data into one buffer and writes it. ReadResponse,
 * ReadLineFromPort and GetBytesToRead read back, and each of them needs an open port. One lock
 * serializes configuration, closing, writing and reading. Transport failures are wrapped in
 * PrinterException with a StatusCode naming the step that failed.
 */
using System.IO.Ports;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace PrintersManager.PrinterTypes;

public class COMPrinter : IPrinterPort, IDisposable
{
    /// <summary>
    /// Replaced with a new instance on every close, so a SerialPort taken from Port before a close
    /// is no longer the live one.
    /// </summary>
    private SerialPort port;
    private int baudRate = 19200;
    /// <summary>
    /// Only OpenPort reads this; while the port is open the getter reports the live port's name
    /// instead.
    /// </summary>
    private string portName = "-1";
    private int readWriteTimeout = 500;
    private object locker = new object();

    public COMPrinter()
    {
        port = new SerialPort();
    }

    public SerialPort Port => port;
    public bool IsOpen => port.IsOpen;

    public string PortName
    {
        get
        {
            if (port.IsOpen)
            {
                return port.PortName;
            }

            return portName;
        }
        set => portName = value;
    }

    public int BaudRate
    {
        get => baudRate;
        // When the port is open the rate applies at once; otherwise it is held until the next
        // OpenPort.
        set
        {
            if (port.IsOpen)
            {
                baudRate = value;
                port.BaudRate = value;
                return;
            }

            baudRate = value;
        }
    }

    public int ReadWriteTimeout
    {
        get => readWriteTimeout;
        // Applies to both reads and writes, at once if the port is open or at the next OpenPort.
        set
        {
            if (port.IsOpen)
            {
                readWriteTimeout = value;
                port.ReadTimeout = value;
                port.WriteTimeout = value;
                return;
            }

            readWriteTimeout = value;
        }
    }

    public bool OpenPort()
    {
        // ClosePort is outside the try, so a failure while closing surfaces as PrinterException
        // rather than false.
        ClosePort();
        try
        {
            lock (locker)
            {
                port.PortName = this.portName;
                port.BaudRate = baudRate;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.DtrEnable = true;
                port.RtsEnable = true;
                port.ReadTimeout = readWriteTimeout;
                port.WriteTimeout = readWriteTimeout;
                port.WriteBufferSize = 4096;
                port.ReadBufferSize = 4096;
                port.Open();
                return true;
            }
        }
        catch
        {
            // Any failure to configure or open, such as a wrong name or a busy port, yields false
            // and drops the exception detail.
            return false;
        }
    }

    public void ClosePort()
    {
        try
        {
            lock (locker)
            {
                if (IsOpen)
                {
                    port.Close();
                    // A fresh SerialPort starts with default settings, which is why OpenPort
                    // reapplies every setting.
                    port = new SerialPort();
                }
            }
        }
        catch (Exception ex)
        {
            throw new PrinterException(StatusCode.CLOSE_PORT, ex);
        }
    }

    public void SendCommand(byte[] command, byte[] data)
    {
        lock (locker)
        {
            // On a closed port nothing is written and no error is raised, and a null command goes
            // undetected.
            if (port.IsOpen)
            {
                int L = 0;
                int length = 0;

                if (command == null)
                {
                    throw new PrinterException(StatusCode.PARAM_CANT_BE_NULL, "command == null");
                }

                length = command.Length;
                if (data != null)
                {
                    L = data.Length;
                }

                // A 3-byte command with 2 bytes of data gives a 5-byte buffer, with the data at
                // offset 3.
                int count = length + L;
                byte[] buffer = new byte[count];
                command.CopyTo(buffer, 0);
                if (L > 0)
                {
                    data.CopyTo(buffer, length);
                }

                WriteToPort(buffer, 0, count);
            }
        }
    }

    /// <summary>
    /// Takes no lock itself; ReadFromPort takes it.
    /// </summary>
    public int ReadResponse(byte[] buffer, int offset, int count)
    {
        if (port.IsOpen)
        {
            return ReadFromPort(buffer, offset, count);
        }

        throw new PrinterException(StatusCode.CLOSE_PORT, "port.IsOpen == false");
    }

    public string ReadLineFromPort(string newLine = "\0")
    {
        if (port.IsOpen)
        {
            var readLine = string.Empty;
            try
            {
                lock (locker)
                {
                    // NewLine is set on every call, so each caller chooses its own line
                    // terminator.
                    port.NewLine = newLine;
                    readLine = port.ReadLine();
                }
            }
            catch (Exception ex)
            {
                throw new PrinterException(StatusCode.READ_RESPONSE, ex);
            }

            return readLine;
        }

        throw new PrinterException(StatusCode.CLOSE_PORT, "port.IsOpen == false");
    }

    public int GetBytesToRead()
    {
        if (port.IsOpen)
        {
            return port.BytesToRead;
        }

        throw new PrinterException(StatusCode.CLOSE_PORT, "port.IsOpen == false");
    }

    public void Dispose()
    {
        ClosePort();
    }

    /// <summary>
    /// A count of -1 fills the buffer from offset to its end, so a 16-byte buffer at offset 4 asks
    /// for 12 bytes. Any other count loops until exactly that many bytes arrive. A timeout ends the
    /// read early and returns the bytes received so far: asking for 10 and getting 4 before
    /// ReadTimeout returns 4. Other errors become READ_RESPONSE.
    /// </summary>
    private int ReadFromPort(byte[] buffer, int offset, int count)
    {
        int bytesRead = 0;
        try
        {
            lock (locker)
            {
                if (count != -1)
                {
                    while (bytesRead != count)
                    {
                        bytesRead += port.Read(buffer, offset + bytesRead, count - bytesRead);
                    }

                    return bytesRead;
                }

                int bufferSpace = buffer.Length - offset;
                while (bytesRead < bufferSpace)
                {
                    bytesRead += port.Read(buffer, offset + bytesRead, bufferSpace - bytesRead);
                }
            }
        }
        catch (TimeoutException)
        {
        }
        catch (Exception ex)
        {
            throw new PrinterException(StatusCode.READ_RESPONSE, ex);
        }

        return bytesRead;
    }

    /// <summary>
    /// Takes no lock itself; SendCommand calls it while holding the lock.
    /// </summary>
    protected void WriteToPort(byte[] buffer, int offset, int count)
    {
        try
        {
            port.Write(buffer, offset, count);
        }
        catch (Exception ex)
        {
            throw new PrinterException(StatusCode.WRITE_TO_PORT, ex);
        }
    }
}
