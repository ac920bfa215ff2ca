/*
 * Stores the traffic counted in a period.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class UpdateTrafficByPeriod : IRequest<Unit>
{
    public DateTime Period { get; }

    public long Traffic { get; }

    public UpdateTrafficByPeriod(DateTime period, long traffic)
    {
        Period = period;
        Traffic = traffic;
    }
}
