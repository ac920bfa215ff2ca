/*
 * Standalone request with a get-only Command. The parameterless constructor leaves Command null,
 * and nothing can assign it afterwards.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateSurveyRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public UpdateSurveyRequest(KioskCommand command)
        {
            Command = command;
        }

        public UpdateSurveyRequest()
        {
        }
    }
}
