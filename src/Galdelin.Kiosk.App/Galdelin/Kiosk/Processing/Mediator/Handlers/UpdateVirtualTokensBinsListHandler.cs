/*
 * Refreshes the virtual-token bins list kept as a kiosk property. It sends the MD5 hash of the
 * stored list to the updates API. A non-empty list in the response replaces the stored value; an
 * empty one only refreshes the property's timestamp. Exceptions other than cancellation are logged
 * and reported as a failed command.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Interfaces.Statistic;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateVirtualTokensBinsListHandler : BaseCommandHandler, IRequestHandler<UpdateVirtualTokensBinsList>
{
    private readonly ICryptoSystem _cryptoSystem;

    public UpdateVirtualTokensBinsListHandler(IServiceProvider serviceProvider, ILogger<UpdateVirtualTokensBinsListHandler> logger, ICryptoSystem cryptoSystem)
        : base(serviceProvider, logger)
    {
        _cryptoSystem = cryptoSystem;
    }

    public async Task<Unit> Handle(UpdateVirtualTokensBinsList request, CancellationToken cancellationToken)
    {
        try
        {
            LogStartCommand("Отримання спику бінів віртуальних токенів.");

            var value = await Mediator.Send(new GetKioskProperty(KioskPropertyKeys.VirtualTokensBinsList));
            // An empty or missing stored value sends a null hash instead of hashing anything.
            var hash = string.IsNullOrEmpty(value) ? null : _cryptoSystem.GetMD5Hash(value);

            GetVirtualTokensBinsListResponse response = await UpdatesApiClient.GetVirtualTokensBinsListResponseZipAsync(hash, cancellationToken);

            var message = default(string);
            // A ResponseCode of -1 skips both the update and the timestamp refresh. A null
            // response passes this check, because null compared with -1 is not equal. It then
            // falls into the up-to-date branch below.
            if (response?.ResponseCode != -1)
            {
                if (!string.IsNullOrEmpty(response?.VirtualTokensBinsList))
                {
                    Logger.LogInformation("Список бінів віртуальних токенів отримано з сервера");

                    await Mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.VirtualTokensBinsList, response.VirtualTokensBinsList, true));

                    Logger.LogInformation("Список бінів віртуальних токенів оновлено");
                    message = "Список бінів віртуальних токенів успішно оновлено.";
                }
                else
                {
                    // No list in the response is taken as "already current". Only the timestamp of
                    // the stored property is refreshed, and its value is kept.
                    message = "Список бінів віртуальних токенів в актуальному стані.";
                    await Mediator.Send(new UpdateKioskPropertyTimeStamp(KioskPropertyKeys.VirtualTokensBinsList));
                }
            }

            Logger.LogInformation(message);

            await SendCommandResult(request, true, message, cancellationToken);
        }
        catch (Exception exc) when (exc is not OperationCanceledException)
        {
            // Cancellation is excluded from this filter, so it propagates without a result being
            // sent.
            Logger.LogError(exc, exc.Message);

            await SendCommandResult(request, false, exc.Message, cancellationToken);
        }

        return Unit.Value;
    }
}
