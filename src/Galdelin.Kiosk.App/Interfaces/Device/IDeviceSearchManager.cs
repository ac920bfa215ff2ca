/*
 * Finds a device of type T, opens and closes it, and rechecks it; the COM-port and TCP/IP forms
 * search on serial ports or on network addresses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Interfaces.Device
{
    public interface IDeviceSearchManager<T> : IDisposable
    {
        T Device { get; }

        bool IsBusy { get; }

        bool Open(bool needPing = false);

        Task<bool> OpenAsync(bool needPing = false, CancellationToken token = default);

        bool Search();

        void Close();

        void CheckDevice();
    }

    public interface IComDeviceSearchManager<T> : IDeviceSearchManager<T>
    {
    }

    public interface ITcpIpDeviceSearchManager<T> : IDeviceSearchManager<T>
    {
    }
}
