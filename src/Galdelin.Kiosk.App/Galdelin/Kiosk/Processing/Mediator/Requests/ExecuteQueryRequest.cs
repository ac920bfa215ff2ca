/*
 * Adds nothing to BaseRequest, so the handler reads everything it needs from the inherited
 * Command.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ExecuteQueryRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public ExecuteQueryRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
