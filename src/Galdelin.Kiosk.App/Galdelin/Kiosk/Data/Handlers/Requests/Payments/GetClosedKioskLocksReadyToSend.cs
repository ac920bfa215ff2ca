/*
 * Asks for the closed kiosk locks that are not sent yet.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetClosedKioskLocksReadyToSend : IRequest<List<KioskLock>>
{
}
