/*
 * Keeps Command itself instead of inheriting it, unlike RegenerateKioskCertificateRequest, which
 * derives from BaseRequest.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class GenerateCertificateRequest : IRequest<Unit>
    {
        public KioskCommand Command { get; }

        public GenerateCertificateRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
