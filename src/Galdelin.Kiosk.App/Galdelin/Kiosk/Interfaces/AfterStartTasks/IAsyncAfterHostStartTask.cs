/*
 * Asynchronous host-start hook; run and stop each accept an optional cancellation token,
 * defaulting to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Interfaces.AfterStartTasks
{
    public interface IAsyncAfterHostStartTask
    {
        Task RunTaskAsync(CancellationToken token = default);

        Task StopTaskAsync(CancellationToken token = default);
    }
}
