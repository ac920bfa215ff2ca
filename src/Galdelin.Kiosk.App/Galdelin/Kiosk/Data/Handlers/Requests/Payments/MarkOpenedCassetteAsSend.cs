/*
 * A Unit-returning MediatR request that identifies an opened cassette record by its long Id.
 */
using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class MarkOpenedCassetteAsSend : IRequest<Unit>
    {
        public long Id { get; }

        public MarkOpenedCassetteAsSend(long id)
        {
            Id = id;
        }
    }
}
