/*
 * Stands apart from BaseRequest and declares its own read-only Command, assigned once in the
 * constructor, with a Unit response.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ClearCachedRequestsRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public ClearCachedRequestsRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
