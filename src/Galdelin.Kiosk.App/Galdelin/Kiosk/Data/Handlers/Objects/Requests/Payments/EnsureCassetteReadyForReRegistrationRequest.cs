/*
 * Before the kiosk registers anew, closes and sends an empty open cassette on behalf of UserId; answers whether the kiosk may go on.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class EnsureCassetteReadyForReRegistrationRequest : IRequest<bool>
{
    public int? UserId { get; }

    public EnsureCassetteReadyForReRegistrationRequest(int? userId)
    {
        UserId = userId;
    }
}
