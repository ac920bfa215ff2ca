/*
 * Published once the mediator is ready, so that events queued before it can be stored.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class MedatorInitializedEvent : INotification
{
}
