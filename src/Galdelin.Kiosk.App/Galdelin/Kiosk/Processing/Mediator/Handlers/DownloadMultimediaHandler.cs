/*
 * Handles the server's multimedia command: the kiosk's multimedia list is read from the server,
 * stored as content (catalog/name and MD5) and every file missing or damaged in the content folder
 * is downloaded. The command fails when the server answers with an error or a file still does not
 * match its hash.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class DownloadMultimediaHandler(IServiceProvider serviceProvider, ILogger<DownloadMultimediaHandler> logger,
    ContentRepository contentRepository, IContentDownloader contentDownloader, IOptions<AppOptions> appOptions)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<DownloadMultimedia>
{
    public async Task<Unit> Handle(DownloadMultimedia request, CancellationToken cancellationToken)
    {
        LogStartCommand("Завантаження мультимедіа...");

        var result = await UpdatesApiClient.GetMultimediaAsync(cancellationToken);
        if (result.Error)
        {
            await SendCommandResult(request, false, result.ErrorInfo?.Message ?? "Сервер повернув помилку.", cancellationToken);
            return Unit.Value;
        }

        var contents = Mapper.Map<List<Content>>(result.Data?.Multimedia ?? []);
        await contentRepository.UpdateAsync(contents, cancellationToken);

        var needDownload = contents.Where(x => !IsValid(x)).ToList();
        await contentDownloader.DownloadAllAsync(needDownload, cancellationToken);
        var failed = needDownload.Where(x => !IsValid(x)).Select(x => x.Path).ToList();

        var message = $"Отримано файлів мультимедіа: {contents.Count}, завантажено: {needDownload.Count - failed.Count}, не вдалося: {failed.Count}."
            + (failed.Count > 0 ? "\n" + string.Join("\n", failed) : string.Empty);
        await SendCommandResult(request, failed.Count == 0, message, cancellationToken);
        LogEndCommand(message);
        return Unit.Value;
    }

    private bool IsValid(Content content) => AdContents.IsValid(content, appOptions.Value.ContentPath);
}
