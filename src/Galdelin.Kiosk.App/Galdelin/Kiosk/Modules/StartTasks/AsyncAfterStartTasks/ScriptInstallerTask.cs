/*
 * Prepares a Linux kiosk host at start-up; on other platforms InstallScripts returns at once. It
 * copies missing helper scripts into system paths and applies or removes the disk write-back
 * drop-ins. It installs the watchdog service and timer when no script failed, removes the legacy
 * startx.service when settings allow, and writes Xwrapper.config once that unit is gone. Writes
 * into root-owned places go through WriteSystemFileWithSudoAsync, and other root steps run as sudo
 * shell commands through CmdCommand. Repeat runs do little, because each step first checks whether
 * its file exists, already matches, or is marked done in local storage.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Utilities;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System.Runtime.InteropServices;
namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class ScriptInstallerTask : IAsyncAfterStartTask
{
    /// <summary>
    /// Key in local storage's CompletedSingleRunTasks that marks Xwrapper.config as written;
    /// renaming it makes every host write the file again.
    /// </summary>
    private const string XwrapperTaskKey = "ScriptInstallerTask.XwrapperConfig";

    private readonly ILogger<ScriptInstallerTask> _logger;
    private readonly StorageManager _storageManager;
    private readonly SettingsManager _settingsManager;

    /// <summary>
    /// Read through the settings manager on every access rather than captured once.
    /// </summary>
    private SettingsConfig.Sections.StartupScriptsSettings StartupScriptsSettings =>
        _settingsManager.Settings.StartupScriptsSettings;


    public ScriptInstallerTask(ILogger<ScriptInstallerTask> logger, StorageManager storageManager,
        SettingsManager settingsManager)
    {
        _logger = logger;
        _storageManager = storageManager;
        _settingsManager = settingsManager;
    }

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        try
        {
            await InstallScripts(token);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }


    /// <summary>
    /// Steps run in a fixed order: scripts, write-back config, watchdog units, legacy startx
    /// removal, Xwrapper.config. Per-script failures are caught inside the loop, so the later steps
    /// still run.
    /// </summary>
    private async Task InstallScripts(CancellationToken token = default)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return;

        // Set by any failed script. It keeps the watchdog units from being installed on this run,
        // and because those units are only written when missing, the next start tries again.
        var hasError = false;

        foreach (var script in LinuxScripts.AllScripts)
        {
            try
            {
                var targetPath = Path.Combine(script.Path, script.FileName);

                // An existing target is never overwritten, so a changed script shipped with the
                // app does not replace a copy already installed.
                if (!File.Exists(targetPath))
                {
                    // The source is looked up under AppContext.BaseDirectory by file name;
                    // script.ScriptContent is not read here.
                    var sourcePath = Path.Combine(AppContext.BaseDirectory, "Scripts", "Linux", script.FileName);
                    var content = await File.ReadAllTextAsync(sourcePath, token);

                    // Нормалізуємо кінці рядків до LF — скрипти запускаються через bash/sh,
                    // CRLF у них видає "$'\r': command not found".
                    content = content.Replace("\r\n", "\n");

                    await WriteSystemFileWithSudoAsync(targetPath, content, token);
                    // The temp file behind the copy is written without execute permission, so a
                    // newly created target is made executable in a separate step.
                    await CmdCommand.ChmodExecutableAsync(targetPath, "<sudo-password>", token);

                    _logger.LogInformation("[Installer] Installed " + script.FileName + " to " + targetPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                hasError = true;
            }
        }
        // Write-back settings are applied even when some scripts failed.
        await EnsureDiskWritebackConfigAsync(token);

        if (!hasError)
            await InstallWatchdogTimerAsync(token);

        bool legacyServiceAbsent;
        // Only an explicit false skips the removal. A null ManageStartx, or a null settings
        // section through the ?. operator, compares as not equal to false, and the removal runs.
        if (StartupScriptsSettings?.ManageStartx != false)
            legacyServiceAbsent = await RemoveLegacyStartxServiceAsync(token);
        else
            legacyServiceAbsent = !File.Exists(Path.Combine("/etc/systemd/system", LinuxScripts.LegacyStartxServiceFileName));

        // Xwrapper.config is written only when startx.service is absent, whether it was removed
        // just now or never installed.
        if (legacyServiceAbsent)
            await EnsureXwrapperConfigAsync(token);
        else
            _logger.LogWarning(
                "[Installer] {Unit} present, Xwrapper.config not written",
                LinuxScripts.LegacyStartxServiceFileName);
    }

    /// <summary>
    /// Синхронізує системний файл із вмістом із налаштувань. Повертає false, якщо
    /// файл уже відповідає бажаному вмісту — повторне застосування нічого не змінює.
    /// </summary>
    private async Task<bool> WriteSystemFileIfChangedAsync(
        string targetPath,
        string content,
        CancellationToken token)
    {
        // A missing file skips the comparison and goes straight to the write. For an existing
        // file, CRLF is turned into LF before merging and comparing, so a file that differs from
        // the wanted text only in line endings counts as unchanged.
        if (File.Exists(targetPath))
        {
            try
            {
                var current = (await File.ReadAllTextAsync(targetPath, token)).Replace("\r\n", "\n");
                // Повторне застосування виконується автоматично при кожному старті —
                // параметри, яких у налаштуваннях немає, зберігаються такими, як їх
                // виставив адміністратор, тоді як відомий нам запис приводиться до еталонних значень.
                content = DiskWritebackConfig.MergeKeys(current, content);

                // Ordinal comparison of the merged text with the current text. When they are
                // equal, nothing is written and the caller skips its follow-up step, such as
                // sysctl -p.
                if (string.Equals(current, content, StringComparison.Ordinal))
                    return false;
            }
            catch (Exception ex)
            {
                // Помилку читання пишемо в лог і перезаписуємо файл.
                _logger.LogWarning(ex, "[Installer] Cannot read {Path}, will overwrite", targetPath);
            }
        }

        // Файлам у /etc/ потрібен sudo; каталоги ще можуть не існувати.
        await CmdCommand.RunSudoWithPipeAndLogAsync($"mkdir -p {Path.GetDirectoryName(targetPath)}", "<sudo-password>", token);
        // Returning true tells the caller the file was created or replaced, so it applies the new
        // settings.
        await WriteSystemFileWithSudoAsync(targetPath, content, token);
        return true;
    }

    /// <summary>
    /// Записує /etc/X11/Xwrapper.config один раз; факт виконання зберігається
    /// в локальному сховищі.
    /// </summary>
    private async Task EnsureXwrapperConfigAsync(CancellationToken token = default)
    {
        // Dictionary kept in local storage. The presence of a key alone marks a finished one-time
        // task, which is why null is stored as the value.
        var completedTasks = _storageManager.Storage.AfterStart.CompletedSingleRunTasks;
        if (completedTasks.ContainsKey(XwrapperTaskKey))
            return;

        try
        {
            await WriteSystemFileWithSudoAsync(
                "/etc/X11/Xwrapper.config",
                "allowed_users=anybody\nneeds_root_rights=yes\n",
                token);

            // The marker is added and saved only after the write succeeded, so a failed write is
            // retried on the next start.
            completedTasks.TryAdd(XwrapperTaskKey, null);
            _storageManager.Save(true);

            _logger.LogInformation("[Installer] Written /etc/X11/Xwrapper.config");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Installer] Failed to write /etc/X11/Xwrapper.config");
        }
    }

    /// <summary>
    /// Видаляє застарілий startx.service, якщо він встановлений: вимикає його,
    /// видаляє файл одиниці та перезавантажує конфігурацію systemd.
    /// Повертає true, якщо файлу одиниці немає або його видалено.
    /// </summary>
    private async Task<bool> RemoveLegacyStartxServiceAsync(CancellationToken token = default)
    {
        const string fileName = LinuxScripts.LegacyStartxServiceFileName;
        var targetPath = Path.Combine("/etc/systemd/system", fileName);

        // A missing unit file counts as success, which lets the caller go on to Xwrapper.config.
        if (!File.Exists(targetPath))
            return true;

        try
        {
            // Сервіс може прибиратись із-під власного процесу; про це пишеться окремо.
            var runningInsideUnit = await IsCurrentProcessInUnitAsync(fileName, token);

            // Disable runs while the unit file still exists, since systemctl needs it to find the
            // unit's install links. daemon-reload comes after rm so systemd forgets the deleted
            // file.
            await CmdCommand.RunSudoWithPipeAndLogAsync(BuildDisableCommand(fileName), "<sudo-password>", token);
            await CmdCommand.RunSudoWithPipeAndLogAsync($"rm -f \"{targetPath}\"", "<sudo-password>", token);
            await CmdCommand.RunSudoWithPipeAndLogAsync("systemctl daemon-reload", "<sudo-password>", token);

            // Success is judged by whether the file is gone, not by the output of the three
            // commands.
            if (File.Exists(targetPath))
            {
                _logger.LogError("[Installer] Failed to remove {Path}", targetPath);
                return false;
            }

            if (runningInsideUnit)
                _logger.LogWarning(
                    "[Installer] Removed {Path}, kiosk runs inside it - reboot required",
                    targetPath);
            else
                _logger.LogInformation(
                    "[Installer] Removed {Path}, running unit is not stopped - takes effect after reboot",
                    targetPath);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Installer] Failed to remove {Path}", targetPath);
            return false;
        }
    }

    /// <summary>
    /// Команда вимкнення systemd-одиниці.
    /// </summary>
    internal static string BuildDisableCommand(string unitName) =>
        $"systemctl disable {unitName}";

    /// <summary>
    /// Reads /proc/self/cgroup and looks for /startx.service in it. On a systemd host, a process
    /// started by that unit has a line such as 0::/system.slice/startx.service. When
    /// /proc/self/cgroup does not exist, the answer is false.
    /// </summary>
    private static async Task<bool> IsCurrentProcessInUnitAsync(string unitName, CancellationToken token)
    {
        if (!File.Exists("/proc/self/cgroup"))
            return false;

        var cgroups = await File.ReadAllTextAsync("/proc/self/cgroup", token);
        return cgroups.Contains("/" + unitName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Переписує запуск startx у .bash_profile та .profile користувача, якщо це потрібно.
    /// </summary>
    private async Task EnsureStartxProfileAsync(CancellationToken token = default)
    {
        // Each profile file is handled in its own try, so a failure with .bash_profile still lets
        // .profile be checked; missing files are skipped.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        foreach (var profileName in new[] { ".bash_profile", ".profile" })
        {
            var path = Path.Combine(home, profileName);
            try
            {
                if (!File.Exists(path))
                    continue;

                var content = await File.ReadAllTextAsync(path, token);
                var rewritten = StartxProfileRewriter.Rewrite(content);
                // A null result from StartxProfileRewriter.Rewrite means nothing needs changing,
                // so the file is left untouched.
                if (rewritten is null)
                    continue;

                // Written directly without sudo, since the file lives in the current user's home,
                // and as UTF-8 without a BOM.
                await File.WriteAllTextAsync(path, rewritten, new System.Text.UTF8Encoding(false), token);

                _logger.LogInformation("[Installer] Updated startx launch in {Path}", path);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[Installer] Failed to update startx launch in {Path}", path);
            }
        }
    }

    /// <summary>
    /// Installs the dotnet-watchdog systemd service and timer units into
    /// /etc/systemd/system and enables the timer when the units were changed.
    /// </summary>
    private async Task InstallWatchdogTimerAsync(CancellationToken token = default)
    {
        try
        {
            var targetDir = "/etc/systemd/system";
            var sourceSystemdDir = Path.Combine(AppContext.BaseDirectory, "Scripts", "Linux", "Systemd");
            var watchdog = LinuxScripts.WatchdogSystemd;

            var serviceTargetPath = Path.Combine(targetDir, watchdog.ServiceFileName);
            var timerTargetPath = Path.Combine(targetDir, watchdog.TimerFileName);

            // Becomes true if either unit file was written, and only then do daemon-reload and
            // enable --now run. With both files present nothing runs, so a timer disabled by hand
            // is not enabled again. With the service present and the timer missing, only the timer
            // is written, but the reload and enable still happen.
            var unitsChanged = false;

            // Install service unit file from Scripts/Linux/Systemd/ into /etc/systemd/system/
            if (!File.Exists(serviceTargetPath))
            {
                var serviceSourcePath = Path.Combine(sourceSystemdDir, watchdog.ServiceFileName);
                var serviceContent = (await File.ReadAllTextAsync(serviceSourcePath, token)).Replace("\r\n", "\n");
                await WriteSystemFileWithSudoAsync(serviceTargetPath, serviceContent, token);
                _logger.LogInformation("[Installer] Installed service unit: {Path}", serviceTargetPath);
                unitsChanged = true;
            }

            // Install timer unit file
            if (!File.Exists(timerTargetPath))
            {
                var timerSourcePath = Path.Combine(sourceSystemdDir, watchdog.TimerFileName);
                var timerContent = (await File.ReadAllTextAsync(timerSourcePath, token)).Replace("\r\n", "\n");
                await WriteSystemFileWithSudoAsync(timerTargetPath, timerContent, token);
                _logger.LogInformation("[Installer] Installed timer unit: {Path}", timerTargetPath);
                unitsChanged = true;
            }

            // Reload systemd and enable-start timer
            if (unitsChanged)
            {
                // daemon-reload comes first so systemd sees the new files before enable --now
                // links and starts the timer.
                await CmdCommand.RunSudoWithPipeAndLogAsync("systemctl daemon-reload", "<sudo-password>", token);
                await CmdCommand.RunSudoWithPipeAndLogAsync($"systemctl enable --now {watchdog.TimerFileName}", "<sudo-password>", token);
                _logger.LogInformation("[Installer] Systemd timer {Timer} enabled and started.", watchdog.TimerFileName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Installer] Failed to install dotnet-watchdog systemd unit files");
        }
    }

    /// <summary>
    /// Applies or removes the sysctl and journald drop-in files for disk writeback
    /// according to the startup scripts settings.
    /// </summary>
    private async Task EnsureDiskWritebackConfigAsync(CancellationToken token = default)
    {
        try
        {
            var sysctlPath = "/etc/sysctl.d/90-kiosk-writeback.conf";
            var journaldPath = "/etc/systemd/journald.conf.d/90-kiosk.conf";

            // The setting decides both files together: true writes or updates both drop-ins, and
            // false removes whichever still exists. A null StartupScriptsSettings throws here and
            // is logged by the catch below.
            if (StartupScriptsSettings.UseFastDiskWriteback)
            {
                var sysctlContent = DiskWritebackConfig.GetSysctlContent(StartupScriptsSettings);
                // sysctl -p runs only when the file was created or changed, so an unchanged config
                // costs one read per start.
                if (await WriteSystemFileIfChangedAsync(sysctlPath, sysctlContent, token))
                {
                    await CmdCommand.RunSudoWithPipeAndLogAsync($"sysctl -p {sysctlPath}", "<sudo-password>", token);
                    _logger.LogInformation("[Installer] Written {Path}: {Content}", sysctlPath, sysctlContent);
                }

                var journaldContent = DiskWritebackConfig.GetJournaldContent(StartupScriptsSettings);
                // journald is restarted only on change, because it loads the drop-in only on
                // restart.
                if (await WriteSystemFileIfChangedAsync(journaldPath, journaldContent, token))
                {
                    await CmdCommand.RunSudoWithPipeAndLogAsync(
                        "systemctl restart systemd-journald", "<sudo-password>", token);
                    _logger.LogInformation("[Installer] Written {Path}: {Content}", journaldPath, journaldContent);
                }
            }
            else
            {
                // Nothing runs when the setting is off and the file is already gone, so turning
                // the setting off does nothing on hosts that never had the file.
                if (File.Exists(sysctlPath))
                {
                    await CmdCommand.RunSudoWithPipeAndLogAsync($"rm -f {sysctlPath}", "<sudo-password>", token);
                    // Після видалення файлу ядерні значення за замовчуванням виставляються явно.
                    await CmdCommand.RunSudoWithPipeAndLogAsync(
                        "sysctl -w vm.dirty_expire_centisecs=3000 vm.dirty_writeback_centisecs=500",
                        "<sudo-password>", token);
                    _logger.LogInformation("[Installer] Removed {Path}, kernel writeback defaults restored", sysctlPath);
                }

                if (File.Exists(journaldPath))
                {
                    // journald is restarted after the drop-in is deleted so it stops using the
                    // removed settings.
                    await CmdCommand.RunSudoWithPipeAndLogAsync($"rm -f {journaldPath}", "<sudo-password>", token);
                    await CmdCommand.RunSudoWithPipeAndLogAsync(
                        "systemctl restart systemd-journald", "<sudo-password>", token);
                    _logger.LogInformation("[Installer] Removed {Path}", journaldPath);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Installer] Failed to apply disk writeback config");
        }
    }


    /// <summary>
    /// The finally removes the temp file even when the sudo copy throws; a failure while writing
    /// the temp file throws before any copy is tried. cp does not create the target's directory, so
    /// it must already exist.
    /// </summary>
    private async Task WriteSystemFileWithSudoAsync(string targetPath, string content, CancellationToken token)
    {
        // Create a temporary file, write the content to it and copy it to the target path using sudo.
        var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Без BOM: він ламає шебанг і розбирання конфігів
        await File.WriteAllTextAsync(tempFilePath, content, new System.Text.UTF8Encoding(false), token);

        try
        {
            var command = $"cp -f \"{tempFilePath}\" \"{targetPath}\"";
            await CmdCommand.RunSudoWithPipeAndLogAsync(command, "<sudo-password>", token);
        }
        finally
        {
            if (File.Exists(tempFilePath))
                File.Delete(tempFilePath);
        }
    }

    /// <summary>
    /// Copies each autostart entry from its ContentFile into the folder built below when that
    /// target is missing; existing entries are never overwritten. Content is LF-normalised and
    /// written without a BOM. Each entry has its own try, so one failure does not stop the others.
    /// </summary>
    private async Task InstallAutostartAsync(CancellationToken token = default)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return;

        var autostartDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".config", "");
        Directory.CreateDirectory(autostartDir);

        foreach (var entry in LinuxAutostart.AllEntries)
        {
            try
            {
                var targetPath = Path.Combine(autostartDir, entry.FileName);
                if (File.Exists(targetPath))
                    continue;

                var content = await File.ReadAllTextAsync(entry.ContentFile, token);
                await File.WriteAllTextAsync(targetPath,
                    content.Replace("\r\n", "\n"),
                    new System.Text.UTF8Encoding(false), token);
                _logger.LogInformation("[Installer] Autostart entry installed: " + targetPath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }

    /// <summary>
    /// Ensures the two helper script lines appear in ~/.xinitrc, compared after trimming so
    /// indented copies count. Missing lines go just before the first line starting with exec
    /// openbox, or at the end if there is none. Both inserts use the same index, so with both
    /// missing, map-touchscreens.sh ends up above setup-monitors.sh, followed by exec openbox. The
    /// file is rewritten even when nothing was added.
    /// </summary>
    private async Task EnsureXinitrcEntriesAsync(CancellationToken token = default)
    {
        var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var xinitrcPath = Path.Combine(homeDir, ".xinitrc");

        if (!File.Exists(xinitrcPath))
        {
            _logger.LogWarning(".xinitrc не знайдено: {Path}", xinitrcPath);
            return;
        }

        var lines = (await File.ReadAllLinesAsync(xinitrcPath, token)).ToList();

        var openboxIndex = lines.FindIndex(l => l.Trim().StartsWith("exec openbox"));

        var required = new[]
        {
            "/usr/local/bin/setup-monitors.sh &",
            "/usr/local/bin/map-touchscreens.sh &",
        };

        foreach (var req in required)
        {
            if (!lines.Any(l => l.Trim().Equals(req, StringComparison.Ordinal)))
            {
                if (openboxIndex >= 0)
                {
                    lines.Insert(openboxIndex, req);
                    _logger.LogInformation("[Installer] Додав у .xinitrc: " + req);
                }
                else
                {
                    lines.Add(req);
                    _logger.LogInformation("[Installer] Додав у кінець .xinitrc: " + req);
                }
            }
        }

        await File.WriteAllLinesAsync(xinitrcPath, lines, new System.Text.UTF8Encoding(false), token);
    }
}
