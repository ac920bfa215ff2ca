/*
 * Adds nothing to BaseRequest, and its single constructor always passes the KioskCommand on.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateNfсSettings : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateNfсSettings(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
