/*
 * Wraps the KioskCommand in this request type; the body adds nothing beyond the base call.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RunExeFile : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public RunExeFile(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
