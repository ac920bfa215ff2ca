/*
 * Closes an open payment with its close time, status and description; the client payment it came from goes along.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class ClosePayment : IRequest<Unit>
{
    public long Id { get; }

    public DateTime CloseDate { get; }

    public PaymentStatus? Status { get; }

    public string? Description { get; }

    public IClienveldeNix? ClienveldeNix { get; }

    public ClosePayment(long id, DateTime closeDate, PaymentStatus? status = null, string? description = null, IClienveldeNix? clienveldeNix = null)
    {
        Id = id;
        CloseDate = closeDate;
        Status = status;
        Description = description;
        ClienveldeNix = clienveldeNix;
    }
}
