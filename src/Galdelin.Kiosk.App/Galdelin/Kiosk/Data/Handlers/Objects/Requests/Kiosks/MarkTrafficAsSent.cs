/*
 * Marks a traffic record as sent.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class MarkTrafficAsSent : IRequest<Unit>
{
    public long Id { get; }

    public MarkTrafficAsSent(long id)
    {
        Id = id;
    }
}
