/*
 * Mediator request wrapping a server KioskCommand; the constructor only forwards it to
 * BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
	public class UpdateVirtualTokensBinsList : BaseRequest, IRequest<Unit>
	{
        public UpdateVirtualTokensBinsList(KioskCommand command) :
            base(command)
        {

        }
    }
}
