/*
 * Deletes the sent ratings older than BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Ratings;

public class DeleteSentRatingsForPeriod : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteSentRatingsForPeriod(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
