/*
 * A BaseRequest subtype whose only payload is the KioskCommand, with a Unit response.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateTerminalEvaluationSettings : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateTerminalEvaluationSettings(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
