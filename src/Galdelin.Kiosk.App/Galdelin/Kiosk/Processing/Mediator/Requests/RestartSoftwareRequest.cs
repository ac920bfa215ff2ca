/*
 * Declares the non-generic IRequest, not IRequest<Unit>. The parameterless constructor leaves the
 * inherited Command null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RestartSoftwareRequest : BaseRequest, IRequest
    {
        #region Constructors
        public RestartSoftwareRequest(KioskCommand command) : base(command)
        {
        }

        public RestartSoftwareRequest()
        {
        }

        #endregion
    }
}
