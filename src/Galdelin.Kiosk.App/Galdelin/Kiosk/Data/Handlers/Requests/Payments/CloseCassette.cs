/*
 * Closes a cassette on its removal by a user, fully or as a partial encashment.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class CloseCassette : IRequest<Unit>
{
    public long Id { get; }

    public int UserId { get; }

    public DateTime CloseDate { get; }

    public bool IsPartialEncashment { get; }

    public string? ExternalId { get; }

    public CloseCassette(long id, int userId, DateTime closedDate, bool isPartialEncashment, string? externalId = null)
    {
        Id = id;
        UserId = userId;
        CloseDate = closedDate;
        IsPartialEncashment = isPartialEncashment;
        ExternalId = externalId;
    }
}
