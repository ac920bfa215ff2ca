/*
 * Stands in for the swap manager on Windows: no command runs, size changes report false, size
 * queries report -1, and the started task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Utilities.Managers.Implementations
{
    /// <summary>
    /// Заглушка для Windows: не робимо реального swap-файлу (Windows керує pagefile окремо).
    /// </summary>
    class WindowsSwapFileManager : ISwapFileManager
    {
        public Task<bool> EnsureSwapFileSizeAsync(int sizeMb, bool persist = true, bool forceReplace = false, CancellationToken token = default) => Task.FromResult(false);
        /// <summary>
        /// -1 marks a value that was not measured, unlike the 0 that the Linux manager returns for
        /// empty results.
        /// </summary>
        public Task<int> GetAvailableDiskSpaceMbAsync(string path = "/", CancellationToken token = default) => Task.FromResult(-1);
        public Task<int> GetCurrentSwapSizeMbAsync(CancellationToken token = default) => Task.FromResult(-1);
        public Task<Task> StartEnsureSwapTaskAsync(int sizeMb, bool persist = true, CancellationToken token = default) => Task.FromResult(Task.CompletedTask);
    }
}
