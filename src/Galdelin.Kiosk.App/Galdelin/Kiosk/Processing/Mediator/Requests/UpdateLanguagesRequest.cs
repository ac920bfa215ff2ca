/*
 * Standalone request with its own Command. The parameterless constructor leaves Command null, and
 * there is no setter to fill it later.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateLanguagesRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public UpdateLanguagesRequest(KioskCommand command)
        {
            Command = command;
        }

        public UpdateLanguagesRequest()
        {
        }
    }
}
