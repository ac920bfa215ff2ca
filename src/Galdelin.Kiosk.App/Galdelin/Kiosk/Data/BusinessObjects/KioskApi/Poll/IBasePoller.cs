/*
 * Contract for an asynchronously disposable poller with start, stop and a wait for a poll event,
 * whose timeout defaults to 20 * 1000 = 20,000 ms.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll
{
    public interface IBasePoller : IAsyncDisposable
    {
        bool Disposed { get; }
        int IntervalSeconds { get; }
        bool IsPolling { get; }

        Task StartAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task StopAsync();

        Task WaitPollProcessEvent(int millisecondsTimeout = 20 * 1000);
    }
}
