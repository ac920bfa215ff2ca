/*
 * A MediatR request whose handler returns a Payment, looked up by the external identifier string
 * held in ExternalId.
 */
using MediatR;

using Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class GeveldeNixByExternalId : IRequest<Payment>
    {
        public string ExternalId { get; }

        public GeveldeNixByExternalId(string externalId)
        {
            ExternalId = externalId;
        }
    }
}
