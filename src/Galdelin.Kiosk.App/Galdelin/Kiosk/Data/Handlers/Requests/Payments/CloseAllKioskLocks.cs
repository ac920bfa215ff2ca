/*
 * Closes every open kiosk lock; answers how many were closed.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class CloseAllKioskLocks : IRequest<int>
{
}
