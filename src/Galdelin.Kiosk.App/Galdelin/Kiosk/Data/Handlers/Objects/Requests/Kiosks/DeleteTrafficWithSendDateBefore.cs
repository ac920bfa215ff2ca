/*
 * Deletes the sent traffic records of periods before BeforeDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class DeleteTrafficWithSendDateBefore : IRequest<Unit>
{
    public DateTime BeforeDate { get; }

    public DeleteTrafficWithSendDateBefore(DateTime beforeDate)
    {
        BeforeDate = beforeDate;
    }
}
