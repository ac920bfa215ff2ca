/*
 * Takes the bills of the open cassette out as a partial encashment by a user.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class ToCarryOutPartialEncashment : IRequest<Unit>
{
    public long CassetteId { get; }

    public int UserId { get; }

    public DateTime CloseDate { get; }

    public ToCarryOutPartialEncashment(long cassetteId, int userId, DateTime closeDate)
    {
        CassetteId = cassetteId;
        UserId = userId;
        CloseDate = closeDate;
    }
}
