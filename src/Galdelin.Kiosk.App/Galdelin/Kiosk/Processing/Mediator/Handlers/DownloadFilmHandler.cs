/*
 * Handles the server's film command: the file at the "URI" argument is downloaded into the films'
 * temporary folder and then moved into the media folder the ad player plays from, under the URI's
 * file name (or the "name" argument); the player reloads its playlist. A failed download leaves
 * no part of the file behind.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Processing.SendLog.Utils;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class DownloadFilmHandler(IServiceProvider serviceProvider, ILogger<DownloadFilmHandler> logger, IHttpClientFactory httpClientFactory)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<DownloadFilmRequest>
{
    public async Task<Unit> Handle(DownloadFilmRequest request, CancellationToken cancellationToken)
    {
        var args = new KioskArguments(request.Command?.RawArgs);
        if (!Uri.TryCreate(args["URI"], UriKind.Absolute, out var uri))
        {
            await SendCommandResult(request, false, "Не вказано адресу фільму (URI).", cancellationToken);
            return Unit.Value;
        }

        var name = Path.GetFileName(args["name"] ?? uri.LocalPath);
        LogStartCommand($"Завантаження фільму {uri}...");
        var tempFile = Path.Combine(DispatcherPathProvider.FilmFolder, name);
        try
        {
            using (var client = httpClientFactory.CreateClient())
            await using (var source = await client.GetStreamAsync(uri, cancellationToken))
            await using (var target = File.Create(tempFile))
            {
                await source.CopyToAsync(target, cancellationToken);
            }

            File.Move(tempFile, Path.Combine(DispatcherPathProvider.MediaFolder, name), true);
        }
        catch
        {
            Directory.Delete(DispatcherPathProvider.FilmFolder, true);
            throw;
        }

        await Mediator.Publish(new PlayListUpdated(), cancellationToken);
        await SendCommandResult(request, true, $"Фільм {name} завантажено.", cancellationToken);
        LogEndCommand($"Фільм {name} завантажено.");
        return Unit.Value;
    }
}
