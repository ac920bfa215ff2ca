/*
 * Mediator request carrying a server KioskCommand; the parameterless constructor passes no command
 * to BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests;

public class UpdateUsersRequest : BaseRequest, IRequest<Unit>
{
	public UpdateUsersRequest(KioskCommand command) : base(command)
	{
            
	}

	public UpdateUsersRequest()
	{

	}
}
