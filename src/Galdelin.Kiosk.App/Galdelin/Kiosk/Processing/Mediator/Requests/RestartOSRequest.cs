/*
 * A BaseRequest subtype with a single constructor, so Command is always assigned from the caller's
 * argument.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RestartOSRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public RestartOSRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
