/*
 * Adds nothing to BaseRequest beyond the command-passing constructor.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateUiResources : BaseRequest, IRequest<Unit>
    {
        public UpdateUiResources(KioskCommand command) : base(command)
        {
        }
    }
}
