/*
 * Declares its own get-only Command instead of inheriting one. An instance built without arguments
 * keeps Command null for good.
 */
using Garvifen.BusinessObjects.Kiosk;
using MediatR;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateKioskPropertiesRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public UpdateKioskPropertiesRequest(KioskCommand command)
        {
            Command = command;
        }

        public UpdateKioskPropertiesRequest()
        {
        }
    }
}
