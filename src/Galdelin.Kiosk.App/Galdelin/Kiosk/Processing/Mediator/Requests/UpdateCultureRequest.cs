/*
 * Uses the non-generic IRequest, and its parameterless constructor leaves the inherited Command
 * null for command-less dispatch.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateCultureRequest : BaseRequest, IRequest
    {
        #region Constructors
        public UpdateCultureRequest(KioskCommand command) : base(command)
        {
        }

        public UpdateCultureRequest()
        {
        }

        #endregion
    }
}
