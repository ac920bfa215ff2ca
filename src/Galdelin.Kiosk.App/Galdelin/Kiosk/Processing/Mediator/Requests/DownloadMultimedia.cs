/*
 * A BaseRequest subtype carrying only the KioskCommand, with a Unit response.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class DownloadMultimedia : BaseRequest, IRequest<Unit>
    {
        public DownloadMultimedia(KioskCommand command) : base(command)
        {
        }
    }
}
