/*
 * Pairs a handler delegate with the callback that detaches it, so a caller can later pass Handler
 * to Remove.
 */
using System;

namespace Galdelin.Kiosk.CommonExtentions.Events.Data;

public class EventSubscription
{
    public Delegate Handler { get; }
    public Action<Delegate> Remove { get; }

    public EventSubscription(Delegate handler, Action<Delegate> remove)
    {
        Handler = handler;
        Remove = remove;
    }
}
