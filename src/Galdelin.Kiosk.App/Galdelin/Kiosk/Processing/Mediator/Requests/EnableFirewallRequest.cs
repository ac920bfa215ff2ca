/*
 * Declares its own get-only Command instead of deriving from BaseRequest, so it is not typed as
 * one.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class EnableFirewallRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public EnableFirewallRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
