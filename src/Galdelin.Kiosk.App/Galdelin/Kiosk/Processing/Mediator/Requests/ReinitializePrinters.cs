/*
 * Declares ReinitializePrinters, a BaseRequest subtype whose only payload is the KioskCommand.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    
    public class ReinitializePrinters : BaseRequest, IRequest<Unit>
    {
        public ReinitializePrinters(KioskCommand command) : base(command)
        {
        }
    }
}
