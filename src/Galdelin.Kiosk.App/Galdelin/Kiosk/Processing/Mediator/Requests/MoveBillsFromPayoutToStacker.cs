/*
 * Carries only the inherited KioskCommand; the single constructor means an instance cannot be
 * built without one.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class MoveBillsFromPayoutToStacker : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public MoveBillsFromPayoutToStacker(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
