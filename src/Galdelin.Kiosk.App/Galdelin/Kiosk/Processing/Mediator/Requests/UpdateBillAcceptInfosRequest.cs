/*
 * A BaseRequest subtype with one constructor, so Command always comes from the caller.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateBillAcceptInfosRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateBillAcceptInfosRequest(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
