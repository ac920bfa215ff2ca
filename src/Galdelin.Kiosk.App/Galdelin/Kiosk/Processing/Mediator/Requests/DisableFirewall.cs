/*
 * Derives from BaseRequest, unlike EnableFirewallRequest, so only this one of the pair can be
 * handled as a BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class DisableFirewall : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public DisableFirewall(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
