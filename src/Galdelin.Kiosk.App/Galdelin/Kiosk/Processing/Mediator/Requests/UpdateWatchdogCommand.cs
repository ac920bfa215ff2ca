/*
 * Mediator request wrapping a server KioskCommand; its constructor only passes the command to
 * BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateWatchdogCommand : BaseRequest, IRequest<Unit>
    {
        public UpdateWatchdogCommand(KioskCommand command) : base(command)
        {

        }
    }
}
