/*
 * Deletes the sent closed cassettes older than BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class DeleteSentCassettesForPeriod : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteSentCassettesForPeriod(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
