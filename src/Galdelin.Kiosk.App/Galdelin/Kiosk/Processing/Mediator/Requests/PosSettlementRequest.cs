/*
 * Standalone request with its own read-only Command, assigned in the constructor and never changed
 * afterwards.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class PosSettlementRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public PosSettlementRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
