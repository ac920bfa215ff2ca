/*
 * Drives a USB receipt printer on Linux through LibUsbDotNet. OpenPort finds the device by
 * VendorID and ProductID, selects configuration 1, detaches any kernel driver from interface 0,
 * claims that interface, and opens bulk endpoint 1 for reading and endpoint 2 for writing.
 * SendCommand joins a command and its data into one bulk write, and ReadResponse does one bulk
 * read. Separate locks guard open/close state, reads and writes, so a read and a write can run at
 * the same time. Dispose closes the device and then calls UsbDevice.Exit.
 */
using Galdelin.Kiosk.Devices.Printers.PrinterTypes;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Serilog;

namespace PrintersManager.PrinterTypes;

public class LinuxUSBPrinter : IPrinterPort, IDisposable, IUSBPrinter
{
    private UsbDevice? _usbDevice;
    private UsbEndpointReader? _reader;
    private UsbEndpointWriter? _writer;
    /// <summary>
    /// Milliseconds allowed for each bulk transfer, read and write alike; it is read on every
    /// transfer, so a change applies to the next one.
    /// </summary>
    public int ReadWriteTimeout { get; set; } = 3000;

    private readonly object _stateLocker = new();
    private readonly object _readLocker = new();
    /// <summary>
    /// Kept separate from _stateLocker and from each other, so a read and a write do not block each
    /// other.
    /// </summary>
    private readonly object _writeLocker = new();

    public bool IsOpen => _usbDevice?.IsOpen ?? false;

    public string PortName
    {
        get => "USB";
        set
        {
            // ignore, not used in linux usb printers
        }
    }

    /// <summary>
    /// Must be set before OpenPort; it takes the first device in UsbDevice.AllDevices that matches
    /// both IDs.
    /// </summary>
    public int VendorID { get; set; }
    public int ProductID { get; set; }

    public bool OpenPort()
    {
        lock (_readLocker)
        lock (_writeLocker)
        lock (_stateLocker)
        {
            // ClosePort locks _stateLocker again; C# locks are reentrant on the same thread, so
            // this nesting does not deadlock.
            ClosePort();

            var usbRegistry = UsbDevice.AllDevices.FirstOrDefault(x =>
                x.Vid == VendorID && x.Pid == ProductID);

            // A missing device or a failed open returns false; failures after this point are
            // logged and rethrown.
            if (usbRegistry is null || !usbRegistry.Open(out var device))
                return false;

            try
            {
                // Detach kernel driver before claiming interface
                if (device is IUsbDevice usbDevice)
                {
                    usbDevice.SetConfiguration(1);

                    // LibUsbDotNet internally stores a SafeHandle (SafeLibUsbDeviceHandle)
                    // but does not expose it publicly — reflection is the only way to access it on Linux.
                    var handleField = device.GetType().GetField("mUsbHandle",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                    // If the private field is absent or is not a SafeHandle, the kernel driver
                    // check is skipped but the interface is still claimed.
                    if (handleField?.GetValue(device) is System.Runtime.InteropServices.SafeHandle mUsbHandle)
                    {
                        if (MonoLibUsb.MonoUsbApi.KernelDriverActive(
                                (MonoLibUsb.MonoUsbDeviceHandle)mUsbHandle, 0) != 0)
                        {
                            MonoLibUsb.MonoUsbApi.DetachKernelDriver(
                                (MonoLibUsb.MonoUsbDeviceHandle)mUsbHandle, 0);
                        }
                    }

                    usbDevice.ClaimInterface(0);
                }

                var reader = device.OpenEndpointReader(ReadEndpointID.Ep01); // Bulk IN
                var writer = device.OpenEndpointWriter(WriteEndpointID.Ep02); // Bulk OUT

                // The fields are assigned only after both endpoints open, so IsOpen stays false if
                // either endpoint throws.
                _usbDevice = device;
                _reader = reader;
                _writer = writer;
            }
            catch (Exception e)
            {
                Log.Logger.Warning(e, e.Message);
                device.Close();
                throw;
            }

            return IsOpen;
        }
    }

    public void ClosePort()
    {
        try
        {
            lock (_readLocker)
            lock (_writeLocker)
            lock (_stateLocker)
            {
                // The fields are cleared even when the device is already closed, so the next
                // OpenPort starts from empty state.
                if (_usbDevice is not null)
                {
                    if (_usbDevice.IsOpen)
                    {
                        // Release interface
                        if (_usbDevice is IUsbDevice usb)
                            usb.ReleaseInterface(0);

                        _reader?.Dispose();
                        _writer?.Dispose();

                        _usbDevice.Close();
                    }

                    _usbDevice = null;
                    _reader = null;
                    _writer = null;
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
        lock (_writeLocker)
        {
            // On a closed device nothing is sent and no error is raised.
            if (IsOpen)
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

    public int ReadResponse(byte[] buffer, int offset, int count)
    {
        // Unlike COMPrinter, a closed device gives 0 bytes instead of throwing.
        lock (_readLocker)
        {
            if (!IsOpen)
                return 0;

            var temp = new byte[count];
            int read = ReadFromPort(temp);
            Array.Copy(temp, 0, buffer, offset, read);
            return read;
        }
    }

    public void Dispose()
    {
        ClosePort();
        // Runs after ClosePort, so the device is released before LibUsbDotNet is shut down.
        UsbDevice.Exit();
    }

    private int ReadFromPort(byte[] buffer)
    {
        lock (_readLocker)
        {
            var errorCode = _reader.Read(buffer, ReadWriteTimeout, out int read);

            // A timeout or a cancelled transfer counts as no data, not an error, and returns
            // whatever was read, often 0.
            if (errorCode != ErrorCode.None &&
                errorCode != ErrorCode.IoCancelled &&
                errorCode != ErrorCode.IoTimedOut)
            {
                throw new PrinterException(StatusCode.READ_RESPONSE, "ReadError: " + errorCode);
            }

            return read;
        }
    }

    private int WriteToPort(byte[] buffer, int offset, int count)
    {
        // Every error code other than None, a timeout included, becomes WRITE_TO_PORT with
        // libusb's last error text added.
        var errorCode = _writer.Write(buffer, ReadWriteTimeout, out var written);

        if (errorCode != ErrorCode.None)
        {
            throw new PrinterException(StatusCode.WRITE_TO_PORT,
                $"ErrorCode: {errorCode}; LastError: {UsbDevice.LastErrorString}");
        }

        return written;
    }
}
