/*
 * Mediator request that wraps a server KioskCommand and hands it unchanged to BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
	public class UpdateVirtualPortSecurityRequest : BaseRequest, IRequest<Unit>
	{
		public UpdateVirtualPortSecurityRequest(KioskCommand command) : base(command)
		{
			
		}
    }
}
