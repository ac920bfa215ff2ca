/*
 * Refreshes the stored server address table. It fetches the addresses from the updates API and
 * maps them to data-model Address objects. It then sends them as an UpdateAddresses request
 * through the mediator and reports success with the record count.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using Galdelin.Kiosk.Data.Handlers.Requests.Addresses;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateAddressHandler : BaseCommandHandler, IRequestHandler<UpdateAddressRequest>
{
    public UpdateAddressHandler(IServiceProvider serviceProvider, ILogger<BaseCommandHandler> logger) : base(serviceProvider, logger)
    {
    }

    public async Task<Unit> Handle(UpdateAddressRequest request, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Обновление таблицы серверов...");

        // Получаем с гетевея таблицу серверов      
        var addresses = await UpdatesApiClient.GetAddressesAsync(cancellationToken);

        if (addresses != null)
        {
            // The same message goes into the log and is sent back as the command's result text.
            var logMessage = $"Таблица серверов была получена. Количество записей: {addresses.Count()}";
            Logger.LogInformation(logMessage);

            // The update is sent before the result is reported, so success is reported only after
            // the local table has been updated.
            await Mediator.Send(new UpdateAddresses(
                    Mapper.Map<List<Address>>(addresses)),   // internal -> external
                cancellationToken);

            await SendCommandResult(request, true, logMessage, cancellationToken);
        }
        else
        {
            // A null response throws, so the stored table stays unchanged and no result is sent
            // from here.
            throw new Exception($"Таблица серверов не получена с сервера.");
        }

        return Unit.Value;
    }
}
