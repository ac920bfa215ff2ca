/*
 * Updates terminal advertising from a server command (UpdateAd, or DownloadBanners, which asks for
 * the same adverts' banners). The optional JSON in RawArgs gives the ad
 * IDs and whether to deactivate the current ads. The download and save itself is done by
 * DownloadAndSaveAdsAsync.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Kiosk;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateAdHandler : BaseAdCommandHandler, IRequestHandler<UpdateAd>, IRequestHandler<DownloadBannersRequest>
{
    public UpdateAdHandler(IServiceProvider serviceProvider, ILogger<UpdateAdHandler> logger)
        : base(serviceProvider, logger)
    {
    }
    
    public async Task<Unit> Handle(UpdateAd request, CancellationToken cancellationToken)
    {
        var command = request.Command;

        LogStartCommand("Оновлення реклами...");

        try
        {
            // Blank or missing arguments yield a null command object instead of a parse attempt.
            var updateAdCommand = string.IsNullOrWhiteSpace(command?.RawArgs)
                ? null
                : JsonConvert.DeserializeObject<UpdateTerminalAdCommand>(command.RawArgs);

            // With no parsed command, an empty ID list and no deactivation are passed on.
            await DownloadAndSaveAdsAsync(updateAdCommand?.TerminalAdsIds ?? [], updateAdCommand?.NeedDeactivateCurrentTerminalAds ?? false, command, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogError(ex, "Помилка оновлення реклами");
            
            // Recording the failure on the command makes the result sent below report the error
            // message. Cancellation is not caught, so it skips that report.
            if (command != null)
            {
                command.ExecutedSuccess = false;
                command.ErrorMessage = ex.Message;
            }
        }

        await SendCommandResult(command, cancellationToken);
        LogEndCommand("Оновлення реклами завершено.");

        return Unit.Value;
    }

    /// <summary>
    /// The banners command names the same adverts, in the same arguments, as UpdateAd.
    /// </summary>
    public Task<Unit> Handle(DownloadBannersRequest request, CancellationToken cancellationToken)
        => Handle(new UpdateAd(request.Command), cancellationToken);
}
