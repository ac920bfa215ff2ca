/*
 * Prunes the local database at start-up by sending MediatR delete requests with UTC cutoffs, then
 * a vacuum request. RunTaskAsync forwards to CleanDb, which runs every step in order inside one
 * try. The first failure or cancellation therefore skips the remaining deletes and the vacuum, and
 * is passed to _logger.Error instead of being thrown. StopTaskAsync does nothing.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Ratings;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.DBUtils;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class CleanDbTask(ILogger<CleanDbTask> logger, IMediator mediator) : IAsyncAfterStartTask
{
    private readonly ILogger<CleanDbTask> _logger = logger;
    private readonly IMediator _mediator = mediator;
    /// <summary>
    /// Day offsets are negative so that AddDays moves back in time: AddDays(Week) is the moment
    /// seven days before now. Month is a flat 31 days, not a calendar month.
    /// </summary>
    protected const int Week = -7;
    protected const int Month = -31;

    public Task RunTaskAsync(CancellationToken token = default)
    {
        return CleanDb(token);
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }

    protected async Task CleanDb(CancellationToken token = default)
    {
        try
        {
            _logger.LogInformation("Очистка локльної БД...");

            //Видаляємо старіші ніж 1 тиждень
            await _mediator.Send(new DeleteEventLogsWithSendDateBefore(DateTime.UtcNow.AddDays(Week)), token);
            // Each cutoff is taken from DateTime.UtcNow at its own send, so later requests get
            // slightly later cutoffs.
            await _mediator.Send(new DeleteTrafficWithSendDateBefore(DateTime.UtcNow.AddDays(Week)), token);

            // Видаляємо старіші ніж 1 місяць
            await _mediator.Send(new DeleteSentCassettesForPeriod(DateTime.UtcNow.AddDays(Month)), token);
            await _mediator.Send(new DeleteSentServiceStatisticForPeriod(DateTime.UtcNow.AddDays(Month)), token);
            await _mediator.Send(new DeleteSentRatingsForPeriod(DateTime.UtcNow.AddDays(Month)), token);

            await _mediator.Send(new DeleteBillsReturnHistoryWithSendDateBefore(DateTime.UtcNow.AddDays(Month)), token);

            // The vacuum is sent only after every delete above has succeeded.
            await _mediator.Send(new VacuumDb(), token);


            _logger.LogInformation("Очистка локльної БД виконана успішно.");
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }
}
