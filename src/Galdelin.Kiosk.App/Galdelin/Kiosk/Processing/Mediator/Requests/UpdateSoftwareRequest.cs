/*
 * Builds with or without a KioskCommand; the parameterless form leaves the inherited Command null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateSoftwareRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateSoftwareRequest(KioskCommand command) : base(command)
        {
        }

        public UpdateSoftwareRequest()
        {
        }
        #endregion
    }
}
