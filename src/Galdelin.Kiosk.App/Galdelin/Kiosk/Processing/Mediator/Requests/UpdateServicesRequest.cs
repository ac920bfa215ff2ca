/*
 * Uses the non-generic IRequest and its own Command, unlike UpdateService, which derives from
 * BaseRequest and uses IRequest<Unit>.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateServicesRequest : IRequest
    {
        public KioskCommand Command { get; }

        public UpdateServicesRequest(KioskCommand command)
        {
            Command = command;
        }

        public UpdateServicesRequest()
        {
        }
    }
}
