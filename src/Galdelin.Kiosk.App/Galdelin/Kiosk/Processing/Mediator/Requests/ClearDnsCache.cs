/*
 * A BaseRequest subtype with no fields of its own, so the command passes through unchanged.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class ClearDnsCache : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public ClearDnsCache(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
