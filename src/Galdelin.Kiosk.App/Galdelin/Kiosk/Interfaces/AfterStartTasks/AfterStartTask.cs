/*
 * Declares two job contracts: one with blocking run and stop calls, one with awaitable,
 * cancellable ones.
 */
namespace Galdelin.Kiosk.Interfaces.AfterStartTasks
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IAfterSatrtTask
    {
        void RunTask();

        void StopTask();
    }

    public interface IAsyncAfterSatrtTask
    {
        /// <summary>
        /// Omitting the token passes default, which never signals cancellation.
        /// </summary>
        Task RunTaskAsync(CancellationToken token = default);

        Task StopTaskAsync(CancellationToken token = default);
    }
}
