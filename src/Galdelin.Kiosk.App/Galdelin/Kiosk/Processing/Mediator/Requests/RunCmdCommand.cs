/*
 * A BaseRequest subtype with no fields of its own, answered with Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RunCmdCommand : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public RunCmdCommand(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
