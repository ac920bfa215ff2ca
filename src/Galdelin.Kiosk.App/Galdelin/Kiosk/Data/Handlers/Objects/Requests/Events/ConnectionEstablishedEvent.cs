/*
 * Published when the kiosk got its connection back, with the time it came back.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class ConnectionEstablishedEvent : INotification
{
    public DateTime EstablishedAt { get; }

    public ConnectionEstablishedEvent(DateTime establishedAt)
    {
        EstablishedAt = establishedAt;
    }
}
