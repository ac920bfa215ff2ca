/*
 * Derives from BaseRequest and adds nothing; the KioskCommand is the only payload.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class RegenerateKioskCertificateRequest : BaseRequest, IRequest<Unit>
    {
        public RegenerateKioskCertificateRequest(KioskCommand command) : base(command)
        {
        }
    }
}
