/*
 * Asks for an unsent traffic record of a period before Period.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class GetTrafficToSend : IRequest<KioskTraffic>
{
    public DateTime Period { get; }

    public GetTrafficToSend(DateTime period)
    {
        Period = period;
    }
}
