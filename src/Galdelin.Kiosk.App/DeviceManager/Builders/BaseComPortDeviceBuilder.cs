/*
 * Base for builders that wrap one device opened by COM port number. The device is fixed at
 * construction, Close and Dispose both forward to the device's Close, and subclasses supply the
 * device type, event source, enabled flag and Open.
 */
using Galdelin.Kiosk.Data.Enums;
using Interfaces.Device;
using Interfaces.Device.Builders;

namespace DeviceManager.Builders
{
    public abstract class BaseComPortDeviceBuilder<TDevice>(TDevice device)
        : IComPortDeviceBuilder<TDevice> where TDevice : IDevice
    {
        public abstract DeviceType DeviceType { get; }
        public abstract EventSource EventSource { get; }
        public abstract bool IsEnabled { get; }
        public virtual bool IsBusy => false;

        public virtual void Close() =>
            Device?.Close();

        public virtual void Dispose() =>
            Close();

        public virtual void HandleDeviceChanged(string serial, string model, string comPort)
        {
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task, ignoring the token.
        /// </summary>
        public virtual async Task CloseAsync(CancellationToken token = default)=> Close();

        public TDevice Device { get; } = device;
        public abstract bool Open(byte comPort, bool needPing = false);
    }
}
