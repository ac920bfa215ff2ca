/*
 * A Unit-returning MediatR request that pairs a long lock Id with an int ServiceId; both stay
 * settable.
 */
using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class InsertKioskLock : IRequest<Unit>
{
    public InsertKioskLock(long id, int serviceId)
    {
        Id = id;
        ServiceId = serviceId;
    }

    public long Id { get; set; }
    public int ServiceId { get; set; }
}
