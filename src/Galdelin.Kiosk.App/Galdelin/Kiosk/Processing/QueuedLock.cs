/*
 * A lock that lets its waiters in by the order they came (a ticket lock over Monitor): the
 * receiver books stacked notes one at a time and in the order the validator reported them.
 */
using System.Threading;

namespace Galdelin.Kiosk.Processing;

public sealed class QueuedLock
{
    private readonly object _innerLock = new();
    private long _ticketsCount;
    private long _ticketToRide = 1;

    public void Enter()
    {
        var myTicket = Interlocked.Increment(ref _ticketsCount);
        Monitor.Enter(_innerLock);
        while (myTicket != Volatile.Read(ref _ticketToRide))
            Monitor.Wait(_innerLock);
    }

    public void Exit()
    {
        Interlocked.Increment(ref _ticketToRide);
        Monitor.PulseAll(_innerLock);
        Monitor.Exit(_innerLock);
    }
}
