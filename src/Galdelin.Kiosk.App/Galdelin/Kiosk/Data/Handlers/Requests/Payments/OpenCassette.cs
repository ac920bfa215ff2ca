/*
 * A MediatR request with no response value that carries the long CassetteId of one cassette.
 */
using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class OpenCassette : IRequest
    {
        public long CassetteId { get; }

        public OpenCassette(long cassetteId)
        {
            CassetteId = cassetteId;
        }
    }
}
