/*
 * Published after the kiosk was registered under a new kiosk id.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class AfterNewKioskRegistrationEvent : INotification
{
    public int CurrentKioskId { get; }

    public int KioskId { get; }

    public AfterNewKioskRegistrationEvent(int currentKioskId, int kioskId)
    {
        CurrentKioskId = currentKioskId;
        KioskId = kioskId;
    }
}
