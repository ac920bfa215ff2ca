/*
 * Asynchronous start hook whose run and stop return tasks and take optional cancellation tokens.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Interfaces.AfterStartTasks
{
    public interface IAsyncAfterStartTask
    {
        Task RunTaskAsync(CancellationToken token = default);

        Task StopTaskAsync(CancellationToken token = default);
    }
}
