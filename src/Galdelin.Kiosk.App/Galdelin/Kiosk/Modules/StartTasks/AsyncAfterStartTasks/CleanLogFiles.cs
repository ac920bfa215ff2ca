/*
 * Deletes old rolling log files at start-up. RunTaskAsync does the work synchronously through
 * CleanLogFilesInternal and then returns an already completed task. Only files matching
 * app-*-*.log directly in PathHelper.LogPath are checked; subfolders are not searched. A file is
 * removed when its last write time plus the configured number of months is earlier than now. Any
 * exception, such as a missing folder or a file that cannot be deleted, ends the loop and goes to
 * _logger.Error.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using Galdelin.KioskConsts.PathData;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class CleanLogFiles(
    ILogger<CleanLogFiles> logger,
    SettingsManager settingsManager) : IAsyncAfterStartTask
{
    protected Settings Settings => settingsManager.Settings;

    private readonly ILogger<CleanLogFiles> _logger = logger;

    public Task RunTaskAsync(CancellationToken token = default)
    {
        CleanLogFilesInternal();

        return Task.CompletedTask;
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }

    private void CleanLogFilesInternal()
    {
        try
        {
            var logsFolderPath = PathHelper.LogPath;


            var files = Directory.GetFiles(logsFolderPath, "app-*-*.log");
            foreach (var filePath in files)
            {
                var lastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath);
                // With CleanLogsEveryMonthPeriod = 3, a file last written four months ago passes
                // the test and is deleted, while one written two months ago stays.
                if (lastWriteTimeUtc.AddMonths(Settings.LoggerSettings.CleanLogsEveryMonthPeriod) < DateTime.UtcNow)
                {
                    _logger.LogInformation($"Видалення лог-файлу: {Path.GetFileName(filePath)}, LastWriteTimeUtc:{lastWriteTimeUtc}.");
                    File.Delete(filePath);
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }
}
