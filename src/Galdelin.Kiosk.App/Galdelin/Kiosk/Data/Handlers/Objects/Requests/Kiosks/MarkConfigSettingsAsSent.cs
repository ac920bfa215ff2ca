/*
 * Marks a changed connection setting as sent at SentDate.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class MarkConfigSettingsAsSent : IRequest<Unit>
{
    public int Id { get; }

    public DateTime SentDate { get; }

    public MarkConfigSettingsAsSent(int id, DateTime sentDate)
    {
        Id = id;
        SentDate = sentDate;
    }
}
