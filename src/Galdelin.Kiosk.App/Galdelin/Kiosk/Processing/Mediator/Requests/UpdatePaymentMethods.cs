/*
 * A BaseRequest subtype that can be built with or without a command; without one, Command is null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdatePaymentMethods : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdatePaymentMethods(KioskCommand command) : base(command)
        {
        }

        public UpdatePaymentMethods()
        {
        }

        #endregion
    }
}
