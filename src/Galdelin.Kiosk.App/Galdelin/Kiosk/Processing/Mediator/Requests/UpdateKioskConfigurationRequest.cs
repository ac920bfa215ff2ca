/*
 * Passes the KioskCommand to BaseRequest; the type alone distinguishes this request.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateKioskConfigurationRequest : BaseRequest, IRequest<Unit>
    {
        public UpdateKioskConfigurationRequest(KioskCommand command) : base(command)
        {
        }
    }
}
