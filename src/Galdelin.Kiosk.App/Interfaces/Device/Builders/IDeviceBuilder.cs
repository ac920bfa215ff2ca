/*
 * Builds and opens one device of type T for the search managers: the device itself, its type and
 * event source, whether it is enabled and busy, and opening it on a COM port, at a network
 * address, or wherever it is found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;

namespace Interfaces.Device.Builders
{
    public interface IDeviceBuilder<T> : IDisposable
    {
        T Device { get; }

        DeviceType DeviceType { get; }

        EventSource EventSource { get; }

        bool IsEnabled { get; }

        bool IsBusy { get; }

        void Close();

        Task CloseAsync(CancellationToken token = default);
    }

    public interface IComPortDeviceBuilder<T> : IDeviceBuilder<T>
    {
        bool Open(byte comPort, bool needPing = false);

        void HandleDeviceChanged(string serial, string model, string comPort);
    }

    public interface ITcpIpDeviceBuilder<T> : IDeviceBuilder<T>
    {
        bool Open(string ipAddress, string port, bool needPing = false);

        void HandleDeviceChanged(string serial, string model, string comPort);
    }

    public interface IAutoSearchDeviceBuilder<T> : IDeviceBuilder<T>
    {
        bool Open();

        Task<bool> OpenAsync(CancellationToken token = default);
    }
}
