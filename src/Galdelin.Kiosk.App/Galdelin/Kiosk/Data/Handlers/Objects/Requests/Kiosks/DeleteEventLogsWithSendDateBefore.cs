/*
 * Deletes the sent events that occurred before BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class DeleteEventLogsWithSendDateBefore : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteEventLogsWithSendDateBefore(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
