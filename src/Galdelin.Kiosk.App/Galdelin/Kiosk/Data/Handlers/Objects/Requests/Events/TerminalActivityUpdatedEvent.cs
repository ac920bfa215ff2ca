/*
 * Published when the terminal activity settings changed, so the system tasks are planned anew.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class TerminalActivityUpdatedEvent : INotification
{
}
