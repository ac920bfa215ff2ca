/*
 * Fetches the ad playlist from the updates API, maps it to the data model and replaces the stored
 * playlist. It then publishes PlayListUpdated so that listeners can reload. The received item
 * count becomes the command's message. The command result is sent after every path, including a
 * caught error.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Repository.Ad;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

/// <summary>
/// Keeps its own mediator and logger references alongside BaseCommandHandler's, and uses them for
/// logging and publishing. Mapping and the start/end logging come from the base class.
/// </summary>
public class UpdatePlayListHandler : BaseCommandHandler, IRequestHandler<UpdatePlayListRequest>
{
    private readonly IMediator _mediator;
    private readonly IUpdatesApiClient _client;
    private readonly ILogger<UpdatePlayListHandler> _logger;
    private readonly PlayListRepository _playListRepository;

    public UpdatePlayListHandler(IServiceProvider serviceProvider,
                              IMediator mediator,
                              IUpdatesApiClient client,
                              ILogger<UpdatePlayListHandler> logger,
                              PlayListRepository playListRepository)
               : base(serviceProvider, logger)
    {
        _mediator = mediator;
        _client = client;
        _logger = logger;
        _playListRepository = playListRepository;
    }
    public async Task<Unit> Handle(UpdatePlayListRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Обновление списка файлов воспроизведения с сервера...");
        try
        {
            var playList = await _client.GetPlaylistAsync(cancellationToken);
            if (playList != null)
            {
                // Count enumerates the received sequence, and the same number goes into both the
                // message and the log.
                var count = playList.Count();
                if (request.Command != null)
                    request.Command.ErrorMessage = $"Количество полученных файлов воспроизведения: {count}";

                _logger.LogInformation("Количество полученных файлов воспроизведения: {0}", count);
                // The playlist is stored before the notification is published, so PlayListUpdated
                // subscribers read the new list.
                await _playListRepository.UpdatePlayListAsync(Mapper.Map<List<Data.Model.Ad.Playlist>>(playList), cancellationToken);

                await _mediator.Publish(new PlayListUpdated(), cancellationToken);
            }
            else
            {
                // A null response stores nothing and publishes no notification.
                if (request.Command != null)
                    request.Command.ErrorMessage = "Полученный с сервера список воспроизведения пуст";
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates. Other errors mark the command failed, and no notification
            // is published.
            if (request.Command != null)
            {
                request.Command.ExecutedSuccess = false;
                request.Command.ErrorMessage = ex.Message;
            }
            _logger.LogError(ex, "Ошибка при обновлении списка воспроизведения: {0}", ex.Message);
        }
        LogEndCommand("Обновление списка файлов воспроизведения с сервера завершено");
        await SendCommandResult(request.Command, cancellationToken);
        return Unit.Value;
    }
}
