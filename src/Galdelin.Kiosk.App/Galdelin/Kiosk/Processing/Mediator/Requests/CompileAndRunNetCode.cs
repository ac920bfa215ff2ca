/*
 * Wraps the KioskCommand in this distinct request type; the body adds nothing beyond the base
 * constructor call.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class CompileAndRunNetCode : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public CompileAndRunNetCode(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
