/*
 * Hands the KioskCommand to BaseRequest; its only difference from siblings is the type.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class EnableRouteRequest : BaseRequest, IRequest<Unit>
    {
        public EnableRouteRequest(KioskCommand command) : base(command)
        {
        }
    }
}
