/*
 * Not a BaseRequest: it keeps its own Command, set once in the constructor, and expects Unit.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class DownloadBannersRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public DownloadBannersRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
