/*
 * A request carrying only the inherited KioskCommand, dispatched by its type and answered with
 * Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class CreateNewDBCommand : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public CreateNewDBCommand(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
