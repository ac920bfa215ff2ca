/*
 * Deletes the sent bill return records older than BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class DeleteBillsReturnHistoryWithSendDateBefore : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteBillsReturnHistoryWithSendDateBefore(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
