/*
 * Backs the service-menu log tab: the fields below hold copy progress and status that the markup
 * reads to draw the bar and message. The cancel button passes the current user to RemoteController
 * and only logs a failure. The copy button first resolves a per-terminal folder on removable
 * media, then copies every file in the log directory and writes the Application and System event
 * logs there as CSV. After each step it calls StateHasChanged so the technician sees progress.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.KioskConsts.PathData;
using Galdelin.Kiosk.Processing.SendLog;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;

public partial class LogsContent : BaseMenuTab
{
    /// <summary>
    /// The markup shows the progress bar only while ProgressValue is non-zero, and adds the "error"
    /// class to the status text when HasError is set.
    /// </summary>
    private string StatusMessage = "";
    private int ProgressValue = 0;
    private int ProgressMax = 0;
    private bool IsCopying = false;
    private bool HasError = false;

    private async Task OnCancelCommandClickAsync()
    {
        try
        {
            await RemoteController.CancelCommandAsync(UserId, UserLogin);
        }
        catch (Exception ex)
        {
            // A failed cancel is only logged, so the status text on screen stays unchanged.
            Logger.LogError(ex, ex.Message);
        }
    }

    private async Task OnCopyLogClickAsync()
    {
        // Ignores repeat clicks during a copy. The finally block resets IsCopying, so a failure
        // cannot lock the button.
        if (IsCopying) return;

        IsCopying = true;
        HasError = false;
        ProgressValue = 0;
        StatusMessage = "Починаємо копіювання...";

        try
        {
            var targetDir = GetRemovablePath(TerminalId.ToString());
            var sourcePath = PathHelper.LogPath;

            var files = Directory.GetFiles(sourcePath);
            // Three steps follow the files: two event logs and a final one. With 4 files the max
            // is 7, and the last step brings ProgressValue to 7, which is 100%.
            ProgressMax = files.Length + 3;

            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var destPath = Path.Combine(targetDir, fileName);
                // Overwriting lets a repeated copy to the same terminal folder replace earlier
                // files.
                File.Copy(file, destPath, true);

                ProgressValue++;
                StatusMessage = "Копіювання файлу " + fileName;
                StateHasChanged();
                await Task.Delay(50);
            }

            ProgressValue++;
            StatusMessage = "Копіювання системного журналу \"Application\"";
            StateHasChanged();
            var applicationLog = await LogsFactory.CreateFullEventLogAsync("Application");
            await File.WriteAllBytesAsync(Path.Combine(targetDir, "application.csv"), applicationLog);

            ProgressValue++;
            StatusMessage = "Копіювання системного журналу \"System\"";
            StateHasChanged();
            var systemLog = await LogsFactory.CreateFullEventLogAsync("System");
            await File.WriteAllBytesAsync(Path.Combine(targetDir, "system.csv"), systemLog);

            ProgressValue++;
            StatusMessage = "Файли журналу успішно скопійовані в " + targetDir;
        }
        catch (Exception ex)
        {
            // Any failure, such as no drive or an I/O error, stops the copy and leaves files
            // already copied in place.
            StatusMessage = "Помилка: " + ex.Message;
            Logger.LogError(ex, ex.Message);
            HasError = true;
        }
        finally
        {
            IsCopying = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// On Windows this picks the first ready removable drive. Elsewhere it takes the first
    /// subdirectory of /media/&lt;current user&gt;. It throws when neither is found, and creates
    /// Logs/&lt;terminalId&gt; under the chosen root.
    /// </summary>
    private string GetRemovablePath(string terminalId)
    {
        string basePath;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable && d.IsReady);
            if (drive == null) throw new Exception("Знімний носій відсутній");
            basePath = Path.Combine(drive.Name, "Logs", terminalId);
        }
        else
        {
            var mediaPath = Path.Combine("/media", Environment.UserName);
            var userMedia = Directory.Exists(mediaPath) ? Directory.GetDirectories(mediaPath).FirstOrDefault() : null;
            if (userMedia == null) throw new Exception("Знімний носій відсутній");
            basePath = Path.Combine(userMedia, "Logs", terminalId);
        }

        Directory.CreateDirectory(basePath);
        return basePath;
    }

    private string GetPercent()
    {
        // ProgressMax is 0 before the first copy, so this avoids dividing by zero. Otherwise 3 of
        // 7 truncates to "42% ".
        if (ProgressMax == 0) return "";

        var percent = (int)((double)ProgressValue / ProgressMax * 100);
        return $"{percent}% ";
    }

    private async Task CopySystemJournalsAsync(string logName, string path, DateTime from, DateTime to)
    {
        // Any name other than the two handled ones throws before anything is written.
        var logData = logName switch
        {
            "System" => await LogsFactory.CreateSystemEventLog(from, to),
            "Application" => await LogsFactory.CreateAppEventLog(from, to),
            _ => throw new ArgumentException("Unknown log name")
        };

        await File.WriteAllBytesAsync(path, logData);
    }
}
