/*
 * Carries only the inherited KioskCommand, with a Unit response.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateService : BaseRequest, IRequest<Unit>
    {
        public UpdateService(KioskCommand command) : base(command)
        {
        }
    }
}
