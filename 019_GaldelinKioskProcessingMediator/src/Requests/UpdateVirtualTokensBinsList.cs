/*
 * Mediator request wrapping a server KioskCommand; the constructor only forwards it to
 * BaseRequest.
 */
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
	public class UpdateVirtualTokensBinsList : BaseRequest
	{
        public UpdateVirtualTokensBinsList(KioskCommand command) :
            base(command)
        {

        }
    }
}
