/*
 * Its only content is the inherited KioskCommand, and MediatR picks the handler by this request
 * type.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ClearDependencyCache : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public ClearDependencyCache(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
