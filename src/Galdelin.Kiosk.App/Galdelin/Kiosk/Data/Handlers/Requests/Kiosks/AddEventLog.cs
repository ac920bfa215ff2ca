/*
 * A Unit-returning MediatR request that describes one event by source and code, with optional
 * BinData text and a settable ForceSendEvents flag.
 */
using MediatR;

using Galdelin.Kiosk.Data.Enums;

using System;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class AddEventLog : IRequest<Unit>
{
    public EventSource EventSource { get; }
    public EventCode EventType { get; }
    public string BinData { get; }
    public bool ForceSendEvents { get; set; }
    public DateTime TimeOccured { get; }

    public AddEventLog(EventSource eventSource, EventCode eventType, string binData = null, bool forceSendEvents = false)
    {
        EventSource = eventSource;
        EventType = eventType;
        BinData = binData;
        ForceSendEvents = forceSendEvents;
        // The time is local and is taken when the request is built, not when a handler later
        // processes it.
        TimeOccured = DateTime.Now;
    }
}
