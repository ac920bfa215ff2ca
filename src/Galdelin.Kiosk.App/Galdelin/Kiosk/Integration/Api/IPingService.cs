/*
 * Ping in blocking and asynchronous forms, each reporting its outcome as a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IPingService
    {
        bool Ping();
        Task<bool> PingAsync(CancellationToken token = default);
    }
}
