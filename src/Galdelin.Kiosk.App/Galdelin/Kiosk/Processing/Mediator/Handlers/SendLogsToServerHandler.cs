/*
 * Handles a server command asking the terminal to upload diagnostics. It reads an optional date
 * range and a set of flags from the command's raw arguments. For each flag equal to "1" it
 * collects one kind of data, compresses it with the 7-Zip archiver (all except the screenshot) and
 * uploads it under the command's ID. Uploads run one at a time in a fixed order. An exception from
 * any step ends the method, so later uploads and the final success status are skipped.
 */
using System.Diagnostics.CodeAnalysis;
using Archivers.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;
using Utilities;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class SendLogsToServerHandler : BaseCommandHandler, IRequestHandler<SendLogsToServerRequest>
{
    private readonly ISevenZipArchiver _sevenZipArchiver;

    public SendLogsToServerHandler(IServiceProvider serviceProvider, ILogger<SendLogsToServerHandler> logger, ISevenZipArchiver sevenZipArchiver) : base(serviceProvider, logger)
    {
        _sevenZipArchiver = sevenZipArchiver;
    }

    public async Task<Unit> Handle(SendLogsToServerRequest request, CancellationToken cancellationToken)
    {
        var command = request.Command;

        LogStartCommand("Відпрвка логів терміналу на сервер...");

        // Culture names handed to XDateTime.TryParse when reading both date arguments.
        var cultures = new[] { "en-US", "ru-RU", "uk-UA" };
        var kioskArguments = new KioskArguments(command.RawArgs);

        // A missing or unparseable bound leaves that end of the range open, at DateTime.MinValue
        // or DateTime.MaxValue.
        if (!XDateTime.TryParse(kioskArguments["dateFrom"], cultures, out var dateFrom))
        {
            dateFrom = DateTime.MinValue;
        }

        if (!XDateTime.TryParse(kioskArguments["dateTo"], cultures, out var dateTo))
        {
            dateTo = DateTime.MaxValue;
        }

        // Moves dateTo to the last millisecond of its day so that whole day is included, e.g.
        // 05.03 00:00 becomes 05.03 23:59:59.999. MaxValue is skipped because AddDays(1) on it
        // would throw ArgumentOutOfRangeException.
        if (dateTo != DateTime.MaxValue)
        {
            var dateToPlusDay = dateTo.AddDays(1);
            dateTo = dateToPlusDay.AddMilliseconds(-1);
        }

        // Each flag counts only when it is exactly "1". Any other value turns that part off.
        var takeScreenshot = kioskArguments["TakeScreenshot"];
        var systemEventLog = kioskArguments["systemEventLog"];
        var appEventLog = kioskArguments["appEventLog"];
        var config = kioskArguments["config"];
        var logs = kioskArguments["logs"];
        var sendWatchDogLogs = kioskArguments["SendWatchDogLogs"];

        Logger.LogInformation($"DateFrom: {dateFrom:dd.MM.yyyy HH:mm:ss}, DateTo: {dateTo:dd.MM.yyyy HH:mm:ss}.");

        if (takeScreenshot == "1")
        {
            // The screenshot is uploaded as raw JPEG bytes, with no compression.
            var bytes = await ScreenshotTaker.GetScreenshotDataAsync(cancellationToken);
            await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, "screenshot.jpg", bytes, cancellationToken);
        }

        if (systemEventLog == "1")
        {
            var bytes = await LogsFactory.CreateSystemEventLog(dateFrom, dateTo, cancellationToken);
            // Empty results are skipped, so no empty archive is uploaded.
            if (bytes.Length > 0)
            {
                // Item1 of the returned tuple is used as the uploaded file name and Item2 as its
                // content.
                var result = await _sevenZipArchiver.CompressAsync("system.csv", bytes, cancellationToken);
                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, result.Item1, result.Item2, cancellationToken);
            }
        }

        if (appEventLog == "1")
        {
            var bytes = await LogsFactory.CreateAppEventLog(dateFrom, dateTo, cancellationToken);
            if (bytes.Length > 0)
            {
                var result = await _sevenZipArchiver.CompressAsync("application.csv", bytes, cancellationToken);
                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, result.Item1, result.Item2, cancellationToken);
            }
        }

        if (config == "1")
        {
            var bytes = LogsFactory.CreateConfig();
            if (bytes.Length > 0)
            {
                var result = await _sevenZipArchiver.CompressAsync("garvifen.config", bytes, cancellationToken);
                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, result.Item1, result.Item2, cancellationToken);
            }
        }

        if (logs == "1")
        {
            // Each key/value pair is one file, with the key used as the name inside the archive.
            // Every file is compressed and sent as a separate upload, and an empty list sends
            // nothing.
            var fileList = LogsFactory.CreateLogs(dateFrom, dateTo);
            foreach (var item in fileList)
            {
                var result = await _sevenZipArchiver.CompressAsync(
                    item.Key,
                    item.Value,
                    cancellationToken);

                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, result.Item1, result.Item2, cancellationToken);
            }
        }

        if (sendWatchDogLogs == "1")
        {
            // Watchdog logs are filtered by the same date range and follow the same per-file
            // compress-and-send path.
            var fileList = LogsFactory.CreateWatcDogLogs(dateFrom, dateTo);
            foreach (var item in fileList)
            {
                var result = await _sevenZipArchiver.CompressAsync(
                    item.Key,
                    item.Value,
                    cancellationToken);

                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, result.Item1, result.Item2, cancellationToken);
            }  
        }
        
        // Success is reported only after every requested upload has finished.
        await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, true), cancellationToken);
        LogEndCommand("Відправка логів терміналу на сервер завершена.");

        return Unit.Value;
    }
}
