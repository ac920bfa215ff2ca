/*
 * Forwards the KioskCommand to BaseRequest. Having only one constructor, it always carries a
 * command.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateTerminalActivitySettings : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateTerminalActivitySettings(KioskCommand command) : base(command)
        {
        }

        #endregion
    }
}
