/*
 * Has two constructors: one sets Command, and the parameterless one leaves the inherited Command
 * null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateAddressRequest : BaseRequest, IRequest<Unit>
    {
        public UpdateAddressRequest(KioskCommand command) : base(command)
        {
        }

        public UpdateAddressRequest()
        {
        }
    }
}
