/*
 * Passes the KioskCommand to BaseRequest and adds no members, so the request type alone tells the
 * handler what to do.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class DisableAuthorizationLockRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public DisableAuthorizationLockRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
