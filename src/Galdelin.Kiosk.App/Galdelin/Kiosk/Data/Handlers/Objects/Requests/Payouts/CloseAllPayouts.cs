/*
 * Closes every open payout, or only those opened before OlderThen; answers how many were closed.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payouts;

public class CloseAllPayouts : IRequest<int>
{
    public DateTime? OlderThen { get; }

    public CloseAllPayouts(DateTime? olderThen = null)
    {
        OlderThen = olderThen;
    }
}
