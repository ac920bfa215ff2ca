/*
 * Closes every open payment, or only those opened before OlderThen; answers how many were closed.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class CloseAllPayments : IRequest<int>
{
    public DateTime? OlderThen { get; }

    public CloseAllPayments(DateTime? olderThen = null)
    {
        OlderThen = olderThen;
    }
}
