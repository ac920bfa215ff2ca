/*
 * Handles the command that refreshes statistic types. It fetches them from the updates API and
 * maps them to StatisticTypes entities. It then hands the whole list to the statistic manager and
 * reports success with the number received. If the API returns null, the handler throws instead of
 * reporting, and the table is left as it was.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Statistic;
using StatisticTypes = Galdelin.Kiosk.Data.Model.Statistic.StatisticTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateStatisticsTypesHandler(
    IServiceProvider serviceProvider,
    IUpdatesApiClient client, ILogger<UpdateStatisticsTypesHandler> logger,
    IDBStatisticManager statisticManager,
    IMapper mapper)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateStatisticsTypesRequest>
{
    private readonly IUpdatesApiClient _client = client;
    private readonly ILogger<UpdateStatisticsTypesHandler> _logger = logger;
    private readonly IDBStatisticManager _statisticManager = statisticManager;
    private readonly IMapper _mapper = mapper;

    public async Task<Unit> Handle(UpdateStatisticsTypesRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Оновлення типів статистики (statistic type) з сервера...");

        var statisticTypes = await _client.GetStatisticTypesAsync(cancellationToken);

        if (statisticTypes is not null)
        {
            // Count() enumerates the returned sequence once for the message. The same text is then
            // used for the log, the command and the result sent to the server.
            var message = $"Отримано з сервера {statisticTypes.Count()} типів статистик.";
            _logger.LogInformation(message);

            if (request.Command is not null)
            {
                request.Command.ErrorMessage = message;
            }

            _logger.LogInformation("Оновлюємо таблицю...");

            // Mapping happens before the database call, so a mapping failure throws before the
            // table is touched and no result is sent.
            await _statisticManager.UpdateStatisticsTypesAsync(_mapper.Map<List<StatisticTypes>>(statisticTypes), cancellationToken);

            _logger.LogInformation("Таблицю оновлено.");

            await SendCommandResult(request, true, message, cancellationToken);

            LogEndCommand("Оновлення типів статистики (statistic type) завершено.");

            return Unit.Value;
        }

        // Reached only when the API returned null. The exception leaves the handler without any
        // command result having been sent from here.
        throw new Exception("Параметри типів статистик не отримані із сервера.");
    }
}
