/*
 * An AddEventLog whose handler swallows any failure, for callers that must not fail on logging.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class AddEventLogSafe : AddEventLog
{
    public AddEventLogSafe(EventSource eventSource, EventCode eventType, string binData = null, bool forceSendEvents = false)
        : base(eventSource, eventType, binData, forceSendEvents)
    {
    }
}
