/*
 * Deletes the sent service statistics older than BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;

public class DeleteSentServiceStatisticForPeriod : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteSentServiceStatisticForPeriod(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
