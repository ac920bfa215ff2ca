/*
 * Adds nothing to BaseRequest; the constructor hands the KioskCommand straight to base, and the
 * response is Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class CheckDiskCommand : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public CheckDiskCommand(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
