/*
 * Sets the time stamp of a kiosk property, now when none is given.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class UpdateKioskPropertyTimeStamp : IRequest<Unit>
{
    public KioskPropertyKeys KioskProperty { get; }

    public DateTime? TimeStamp { get; }

    public UpdateKioskPropertyTimeStamp(KioskPropertyKeys kioskProperty, DateTime? timeStamp = null)
    {
        KioskProperty = kioskProperty;
        TimeStamp = timeStamp;
    }
}
