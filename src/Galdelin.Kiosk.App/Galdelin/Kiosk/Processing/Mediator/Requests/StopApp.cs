/*
 * Carries the inherited KioskCommand only; MediatR routes it by this type.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class StopApp : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public StopApp(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
