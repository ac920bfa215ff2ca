/*
 * Passes the KioskCommand to BaseRequest with no extra members, and its Unit response carries no
 * result.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class PerformRemoteEncashmentRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public PerformRemoteEncashmentRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
