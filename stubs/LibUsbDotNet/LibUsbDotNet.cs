/*
 * Stand-in for LibUsbDotNet (with its MonoLibUsb part), which no registry serves: only the members
 * the Linux USB receipt printer port calls, done for real over the system's libusb-1.0 (Debian's
 * libusb-1.0-0) through P/Invoke. Devices are listed by vendor and product id, opened, configured,
 * their interface claimed (after the kernel driver is detached) and bulk endpoints read and written.
 * The open device keeps its libusb handle in the private field mUsbHandle, where the port looks for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LibUsbDotNet.Main;
using MonoLibUsb;

namespace LibUsbDotNet
{
    /// <summary>
    /// Only SetConfiguration, ClaimInterface and ReleaseInterface are declared here, a small subset
    /// of LibUsbDotNet's IUsbDevice.
    /// </summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
    }

    public abstract class UsbDevice
    {
        private static IntPtr _context;

        internal static IntPtr Context
        {
            get
            {
                if (_context == IntPtr.Zero)
                {
                    Check(Native.libusb_init(out _context));
                }
                return _context;
            }
        }

        public static string LastErrorString { get; internal set; } = string.Empty;

        /// <summary>
        /// Every USB device on the system, listed anew on each read.
        /// </summary>
        public static List<UsbRegistry> AllDevices
        {
            get
            {
                var result = new List<UsbRegistry>();
                var count = (long)Native.libusb_get_device_list(Context, out var list);
                Check((int)Math.Min(count, 0));
                for (var i = 0; i < count; i++)
                {
                    var device = Marshal.ReadIntPtr(list, i * IntPtr.Size);
                    var descriptor = new byte[18];
                    if (Native.libusb_get_device_descriptor(device, descriptor) == 0)
                    {
                        result.Add(new UsbRegistry(Native.libusb_ref_device(device), descriptor[8] | descriptor[9] << 8, descriptor[10] | descriptor[11] << 8));
                    }
                }
                Native.libusb_free_device_list(list, 1);
                return result;
            }
        }

        public abstract bool IsOpen { get; }
        public abstract bool Close();
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);

        /// <summary>
        /// Ends the libusb session; the next listing starts a new one.
        /// </summary>
        public static void Exit()
        {
            if (_context != IntPtr.Zero)
            {
                Native.libusb_exit(_context);
                _context = IntPtr.Zero;
            }
        }

        internal static int Check(int code)
        {
            if (code < 0)
            {
                LastErrorString = Marshal.PtrToStringAnsi(Native.libusb_error_name(code));
                throw new InvalidOperationException(LastErrorString);
            }
            return code;
        }
    }

    internal sealed class LibUsbDevice : UsbDevice, IUsbDevice
    {
        private MonoUsbDeviceHandle mUsbHandle;

        internal LibUsbDevice(MonoUsbDeviceHandle handle)
        {
            mUsbHandle = handle;
        }

        public override bool IsOpen => mUsbHandle != null && !mUsbHandle.IsClosed;

        public override bool Close()
        {
            mUsbHandle?.Dispose();
            return true;
        }

        /// <summary>
        /// SetConfiguration and ClaimInterface pass the libusb result through Check, so a failure
        /// throws InvalidOperationException. LibUsbDotNet's own calls report a failure by returning
        /// false and recording the error instead. ReleaseInterface here does the same as the
        /// library and just returns false.
        /// </summary>
        public bool SetConfiguration(byte config) => Check(Native.libusb_set_configuration(mUsbHandle, config)) == 0;
        public bool ClaimInterface(int interfaceID) => Check(Native.libusb_claim_interface(mUsbHandle, interfaceID)) == 0;
        public bool ReleaseInterface(int interfaceID) => Native.libusb_release_interface(mUsbHandle, interfaceID) == 0;

        public override UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID) => new(mUsbHandle, (byte)readEndpointID);
        public override UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID) => new(mUsbHandle, (byte)writeEndpointID);
    }

    public abstract class UsbEndpointBase : IDisposable
    {
        private readonly MonoUsbDeviceHandle _handle;
        private readonly byte _endpoint;

        internal UsbEndpointBase(MonoUsbDeviceHandle handle, byte endpoint)
        {
            _handle = handle;
            _endpoint = endpoint;
        }

        /// <summary>
        /// One bulk transfer; a timeout keeps the bytes that did pass in transferLength.
        /// </summary>
        protected ErrorCode Transfer(byte[] buffer, int timeout, out int transferLength)
        {
            var code = Native.libusb_bulk_transfer(_handle, _endpoint, buffer, buffer.Length, out transferLength, (uint)timeout);
            if (code < 0)
            {
                UsbDevice.LastErrorString = Marshal.PtrToStringAnsi(Native.libusb_error_name(code));
            }
            return code switch
            {
                0 => ErrorCode.None,
                -7 => ErrorCode.IoTimedOut,
                -10 => ErrorCode.IoCancelled,
                _ => ErrorCode.IoSyncFailed
            };
        }

        public void Dispose()
        {
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(MonoUsbDeviceHandle handle, byte endpoint) : base(handle, endpoint)
        {
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength) => Transfer(buffer, timeout, out transferLength);
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(MonoUsbDeviceHandle handle, byte endpoint) : base(handle, endpoint)
        {
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength) => Transfer(buffer, timeout, out transferLength);
    }

    internal static class Native
    {
        private const string Lib = "libusb-1.0.so.0";

        [DllImport(Lib)] internal static extern int libusb_init(out IntPtr context);
        [DllImport(Lib)] internal static extern void libusb_exit(IntPtr context);
        [DllImport(Lib)] internal static extern IntPtr libusb_get_device_list(IntPtr context, out IntPtr list);
        [DllImport(Lib)] internal static extern void libusb_free_device_list(IntPtr list, int unrefDevices);
        [DllImport(Lib)] internal static extern IntPtr libusb_ref_device(IntPtr device);
        [DllImport(Lib)] internal static extern void libusb_unref_device(IntPtr device);
        [DllImport(Lib)] internal static extern int libusb_get_device_descriptor(IntPtr device, byte[] descriptor);
        [DllImport(Lib)] internal static extern int libusb_open(IntPtr device, out IntPtr handle);
        [DllImport(Lib)] internal static extern void libusb_close(IntPtr handle);
        [DllImport(Lib)] internal static extern int libusb_set_configuration(MonoUsbDeviceHandle handle, int configuration);
        [DllImport(Lib)] internal static extern int libusb_claim_interface(MonoUsbDeviceHandle handle, int interfaceNumber);
        [DllImport(Lib)] internal static extern int libusb_release_interface(MonoUsbDeviceHandle handle, int interfaceNumber);
        [DllImport(Lib)] internal static extern int libusb_kernel_driver_active(MonoUsbDeviceHandle handle, int interfaceNumber);
        [DllImport(Lib)] internal static extern int libusb_detach_kernel_driver(MonoUsbDeviceHandle handle, int interfaceNumber);
        [DllImport(Lib)] internal static extern int libusb_bulk_transfer(MonoUsbDeviceHandle handle, byte endpoint, byte[] data, int length, out int transferred, uint timeout);
        [DllImport(Lib)] internal static extern IntPtr libusb_error_name(int code);
    }
}

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Only four codes exist here. Transfer folds every libusb failure other than a timeout (-7) or
    /// an interrupt (-10) into IoSyncFailed, where LibUsbDotNet's ErrorCode has many more distinct
    /// members.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        IoSyncFailed = -1,
        IoTimedOut = -2,
        IoCancelled = -3
    }

    /// <summary>
    /// Holds only Ep01 (0x81), where LibUsbDotNet's ReadEndpointID lists further endpoints;
    /// WriteEndpointID below is likewise cut down to Ep02.
    /// </summary>
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID : byte
    {
        Ep02 = 0x02
    }

    /// <summary>
    /// One listed device: its ids, and Open, which gives a device that can be configured and read.
    /// </summary>
    public class UsbRegistry
    {
        private readonly IntPtr _device;

        internal UsbRegistry(IntPtr device, int vid, int pid)
        {
            _device = device;
            Vid = vid;
            Pid = pid;
        }

        ~UsbRegistry()
        {
            Native.libusb_unref_device(_device);
        }

        public int Vid { get; }
        public int Pid { get; }

        public bool Open(out UsbDevice usbDevice)
        {
            usbDevice = null;
            if (Native.libusb_open(_device, out var handle) != 0)
            {
                return false;
            }
            usbDevice = new LibUsbDevice(new MonoUsbDeviceHandle(handle));
            return true;
        }
    }
}

namespace MonoLibUsb
{
    /// <summary>
    /// An open libusb device handle, closed with libusb_close.
    /// </summary>
    public class MonoUsbDeviceHandle : SafeHandle
    {
        internal MonoUsbDeviceHandle(IntPtr handle) : base(IntPtr.Zero, true)
        {
            SetHandle(handle);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            LibUsbDotNet.Native.libusb_close(handle);
            return true;
        }
    }

    public static class MonoUsbApi
    {
        public static int KernelDriverActive(MonoUsbDeviceHandle deviceHandle, int interfaceNumber) => LibUsbDotNet.Native.libusb_kernel_driver_active(deviceHandle, interfaceNumber);
        public static int DetachKernelDriver(MonoUsbDeviceHandle deviceHandle, int interfaceNumber) => LibUsbDotNet.Native.libusb_detach_kernel_driver(deviceHandle, interfaceNumber);
    }
}
