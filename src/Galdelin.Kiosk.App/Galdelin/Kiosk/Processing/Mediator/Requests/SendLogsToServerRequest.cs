/*
 * Adds no members to BaseRequest, so the KioskCommand is its whole payload.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class SendLogsToServerRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public SendLogsToServerRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
