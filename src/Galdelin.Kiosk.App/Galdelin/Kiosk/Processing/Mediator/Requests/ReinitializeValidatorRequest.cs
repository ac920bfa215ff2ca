/*
 * Forwards the KioskCommand to BaseRequest, and the response type is Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ReinitializeValidatorRequest : BaseRequest, IRequest<Unit>
    {
        public ReinitializeValidatorRequest(KioskCommand command) : base(command)
        {
        }
    }
}
