/*
 * Handles the update-software command by picking a target version and comparing it with the
 * installed one. The target comes from an "update_version" argument in the command's raw
 * arguments, or else from the downloader's stable version. When the two versions differ, it
 * downloads the update and then rewrites the start script so the old version string becomes the
 * new one. Only if both steps succeed does it report success, wait for the default page and
 * restart the application. A failure in either step is reported as a failed command, and no
 * restart happens.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using Galdelin.KioskConsts.PathData;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Garvifen.BusinessObjects.Kiosk;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Options;
using Galdelin.Kiosk.Processing.SendLog;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateSoftwareHandler(
    IServiceProvider serviceProvider,
    ILogger<UpdateSoftwareHandler> logger,
    IKioskAppUpdatesDownloader downloader,
    IOptions<KioskAppOptions> appOptions,
    IDefaultPageWaiter defaultPageWaiter)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateSoftwareRequest>
{
    private readonly IKioskAppUpdatesDownloader _downloader = downloader;
    private readonly IOptions<KioskAppOptions> _appOptions = appOptions;
    private readonly IDefaultPageWaiter _defaultPageWaiter = defaultPageWaiter;

    private string StartScriptPath => _appOptions.Value.StartScriptPath;

    public async Task<Unit> Handle(UpdateSoftwareRequest request, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Проверка обновления программного обеспечения...");

        var kioskCommand = request.Command;
        KioskArguments? parsedArguments = null;
        Version? explicitVersion = null;

        // When RawArgs is null or empty, nothing is parsed. An absent or unparsable update_version
        // also leaves explicitVersion null, so the stable version is used. For example, "2.4.1"
        // parses into a Version, while "latest" does not.
        if (!string.IsNullOrEmpty(kioskCommand?.RawArgs))
        {
            parsedArguments = new KioskArguments(kioskCommand.RawArgs);

            var str = parsedArguments["update_version"];

            if (Version.TryParse(str, out var v))
            {
                explicitVersion = v;
                Logger.LogInformation($"Версія для оновлення з аргуменів команди: {explicitVersion}");
            }
        }

        var currentVersion = _downloader.GetCurrentVersion();

        var versionToUpdate = explicitVersion ?? await _downloader.GetStableVersion(cancellationToken);

        // Version equality compares each component, so 2.4.1 equals 2.4.1. However, 2.4 does not
        // equal 2.4.0, because the missing build number is kept as -1 rather than 0.
        if (currentVersion == versionToUpdate)
        {
            var message = $"На терминале уже остановленна версия {currentVersion}. Обновление не требуется.";
            Logger.LogInformation(message);

            await SendCommandResult(request, true, message, cancellationToken);
            return Unit.Value;
        }

        // The && short-circuits, so the script is switched only after TryDownloadUpdatesAsync
        // returned true. A failed download therefore never points the start script at the new
        // version.
        var isSuccess = await _downloader.TryDownloadUpdatesAsync(versionToUpdate, cancellationToken)
                        && await SwitchAppVersionAsync(currentVersion, versionToUpdate, cancellationToken);

        if (isSuccess)
        {
            var message = $"Версия на терминале успешно обновлена с {currentVersion} до {versionToUpdate}.";
            // The result goes to the server first. Only then does WaitAsync hold the restart until
            // the default-page wait completes, and RestartAfterUpdate runs last.
            await SendCommandResult(request, true, message, cancellationToken);

            Logger.LogInformation("Перезапуск ПЗ...");
            await _defaultPageWaiter.WaitAsync(ct: cancellationToken);
            ApplicationController.RestartAfterUpdate();
        }
        else
        {
            var message = $"Обновление с {currentVersion} до {versionToUpdate} завершилось ошибкой";

            Logger.LogWarning(message);
            await SendCommandResult(request, false, message, cancellationToken);
        }

        return Unit.Value;
    }

    /// <summary>
    /// Returns false without writing anything when the script file is missing or does not contain
    /// the old version text. Otherwise every occurrence of that text is replaced, so "2.4.0"
    /// becomes "2.5.0" anywhere it appears in the script.
    /// </summary>
    private async Task<bool> SwitchAppVersionAsync(Version oldVersion, Version newVersion, CancellationToken cancellationToken)
    {
        if (!File.Exists(StartScriptPath))
        {
            Logger.LogWarning("Файл скрипта для запуска не найден (" + StartScriptPath + ")");
            return false;
        }

        var scriptText = await File.ReadAllTextAsync(StartScriptPath, cancellationToken);

        if (scriptText.Contains(oldVersion.ToString()))
        {
            Logger.LogInformation($"Переключение версиии ПО с версии {oldVersion} на версиию {newVersion}");

            var newScriptValue = scriptText.Replace(oldVersion.ToString(), newVersion.ToString());
            await File.WriteAllTextAsync(StartScriptPath, newScriptValue, cancellationToken);

            // The rewritten script is also written to a file of the same name under
            // PathHelper.KioskRootFolder, so both copies carry the new version.
            var pathToScript = Path.Combine(PathHelper.KioskRootFolder, Path.GetFileName(StartScriptPath));
            await File.WriteAllTextAsync(pathToScript, newScriptValue, cancellationToken);
        }
        else
        {
            Logger.LogWarning(
                $"В файле скрипта для запуска ({StartScriptPath}) не найдена старая версия ({oldVersion})");

            Logger.LogWarning(scriptText);
            return false;
        }

        return true;
    }
}
