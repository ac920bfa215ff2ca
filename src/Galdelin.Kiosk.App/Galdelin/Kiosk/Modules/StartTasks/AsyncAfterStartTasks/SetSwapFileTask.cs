/*
 * Startup task that, on Linux only, makes sure a swap file of a fixed size exists. It runs this
 * once by recording its name in the stored AfterStart state. The mark is kept in
 * CompletedSingleRunTasks of the local Storage and saved through StorageManager, so later starts
 * find it and skip the work for as long as that stored state survives.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.LocalStorage;
using StorageMembers = Galdelin.Kiosk.Modules.LocalStorage.StorageMembers;
using Galdelin.Kiosk.Utilities.Managers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class SetSwapFileTask : IAsyncAfterStartTask
{
    private readonly ILogger<SetSwapFileTask> _logger;
    private readonly ISwapFileManager         _swapFileManager;
    private readonly StorageManager           _storageManager;
    /// <summary>
    /// Size passed to EnsureSwapFileSizeAsync; its unit is whatever ISwapFileManager expects.
    /// </summary>
    private const    int                      SwapSize = 2048;

    public Storage Storage => _storageManager.Storage;

    public StorageMembers.AfterStart AfterStart => Storage.AfterStart;

    public SetSwapFileTask(ILogger<SetSwapFileTask> logger, ISwapFileManager swapFileManager, StorageManager storageManager)
    {
        _logger          = logger;
        _swapFileManager = swapFileManager;
        _storageManager  = storageManager;
    }

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        // Потрібно для того, щоб наступний код запускався тільки на Linux
        if (OperatingSystem.IsOSPlatform("Linux") is false)
            return;
        try
        {
            await SetLinuxSwapFile(token);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }

        return;
    }

    public Task StopTaskAsync(CancellationToken token = default) => Task.CompletedTask;

    private async Task SetLinuxSwapFile(CancellationToken cancellationToken = default)
    {
        // The class name is the key, so renaming the class would make the task run again on the
        // next start.
        if (AfterStart.CompletedSingleRunTasks.TryGetValue(nameof(SetSwapFileTask), out object? _))
            return;

        try
        {
            await _swapFileManager.EnsureSwapFileSizeAsync(SwapSize, true, true);
            // The mark is added only after the swap call returns without throwing, so a failed
            // attempt is tried again on the next start.
            AfterStart.CompletedSingleRunTasks.TryAdd(nameof(SetSwapFileTask), null);

            // Save is called so the new mark is written out together with the rest of the storage.
            _storageManager.Save(true);
        }
        catch (Exception ex)
        {
            // Errors from the swap call or from saving are logged, and the mark stays unset if the
            // swap call failed.
            _logger.Error(ex, ex.Message);
        }
    }
}
