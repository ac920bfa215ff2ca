/*
 * Swap-file contract: ensure a size in megabytes, and read the current swap size and free disk
 * space.
 */
namespace Galdelin.Kiosk.Utilities.Managers;

public interface ISwapFileManager
{
    Task<bool> EnsureSwapFileSizeAsync(int sizeMb, bool persist = true, bool forceReplace = false, CancellationToken token = default);

    Task<int> GetCurrentSwapSizeMbAsync(CancellationToken token = default);

    Task<int> GetAvailableDiskSpaceMbAsync(string path = "/", CancellationToken token = default);

    /// <summary>
    /// Awaiting the outer task yields the inner task, which must itself be awaited to see the swap
    /// work finish.
    /// </summary>
    Task<Task> StartEnsureSwapTaskAsync(int sizeMb, bool persist = true, CancellationToken token = default);
}
