/*
 * Keeps its own Command rather than deriving from BaseRequest; the parameterless form leaves it
 * null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdatePlayListRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public UpdatePlayListRequest(KioskCommand command)
        {
            Command = command;
        }

        public UpdatePlayListRequest()
        {
        }
    }
}
