/*
 * Declares the non-generic IRequest. The parameterless constructor leaves the inherited Command
 * null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateSkinRequest : BaseRequest, IRequest
    {
        #region Constructors
        public UpdateSkinRequest(KioskCommand command) : base(command)
        {
        }

        public UpdateSkinRequest()
        {
        }
        #endregion
    }
}
