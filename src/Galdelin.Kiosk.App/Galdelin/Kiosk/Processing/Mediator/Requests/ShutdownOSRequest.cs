/*
 * A BaseRequest subtype whose single constructor requires the KioskCommand, with a Unit response.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ShutdownOSRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public ShutdownOSRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
