/*
 * Asks for the newest event of a source, of the given code when one is given.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class GetLastEventLog : IRequest<EventLog>
{
    public EventSource EventSource { get; }

    public EventCode? EventCode { get; }

    public GetLastEventLog(EventSource eventSource, EventCode? eventCode = null)
    {
        EventSource = eventSource;
        EventCode = eventCode;
    }
}
