/*
 * Carries only the inherited KioskCommand, which is passed to the base constructor unchanged.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RunATCommand : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public RunATCommand(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
