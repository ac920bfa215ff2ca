/*
 * Forwards the KioskCommand to BaseRequest without adding fields, and expects Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateAd : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateAd(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
