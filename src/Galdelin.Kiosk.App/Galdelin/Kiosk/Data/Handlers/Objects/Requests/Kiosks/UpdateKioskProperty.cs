/*
 * Sets a kiosk property, with a new time stamp when SetTimeStamp is true.
 */
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class UpdateKioskProperty : IRequest<Unit>
{
    public KioskPropertyKeys KioskProperty { get; }

    public string Value { get; }

    public bool SetTimeStamp { get; }

    public UpdateKioskProperty(KioskPropertyKeys kioskProperty, string value, bool setTimeStamp = false)
    {
        KioskProperty = kioskProperty;
        Value = value;
        SetTimeStamp = setTimeStamp;
    }
}
