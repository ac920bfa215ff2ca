/*
 * A BaseRequest subtype whose single constructor requires the KioskCommand, so Command is set
 * whenever it is created.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class GenerateNewPaymentSignKeys : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public GenerateNewPaymentSignKeys(KioskCommand command) : base(command)
        {
        }
        #endregion
    }
}
