/*
 * Published when the kiosk lost its connection, with the time it was lost.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class ConnectionBrokenEvent : INotification
{
    public DateTime BrokenAt { get; }

    public ConnectionBrokenEvent(DateTime brokenAt)
    {
        BrokenAt = brokenAt;
    }
}
