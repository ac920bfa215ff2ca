/*
 * Adds no members; the KioskCommand reaches BaseRequest through the constructor.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class DownloadFilmRequest : BaseRequest, IRequest<Unit>
    {
        public DownloadFilmRequest(KioskCommand command) : base(command)
        {
        }
    }
}
