/*
 * A Unit-returning MediatR request that identifies a closed cassette record by its long Id.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class MarkClosedCassetteAsSend : IRequest<Unit>
    {
        public long Id { get; }

        public MarkClosedCassetteAsSend(long id)
        {
            Id = id;
        }
    }
}
