/*
 * Carries a KioskCommand through BaseRequest as ApplyConfigFileFromServer, and its response type
 * is Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ApplyConfigFileFromServer : BaseRequest, IRequest<Unit>
    {
        public ApplyConfigFileFromServer(KioskCommand command) : base(command)
        {
        }
    }
}
