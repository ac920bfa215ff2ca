/*
 * Keeps, for each event source object, a list of queued subscriptions. Each subscription forwards
 * raised events into its own channel, so its handler runs one event at a time in arrival order.
 * Sync handlers are wrapped into async ones that return a completed task. Each subscription's
 * token is linked to both the manager's token and the caller's token, so cancelling either one, or
 * disposing the manager, stops it. Unsubscribe disposes every subscription for one source, and
 * Dispose does this for all sources.
 */
using System.Threading.Channels;

namespace Galdelin.Kiosk.CommonExtentions.EventChannels;

public class EventQueueManager(CancellationToken token) : IDisposable
{
    private readonly CancellationTokenSource _cts =CancellationTokenSource.CreateLinkedTokenSource(token);
    /// <summary>
    /// Keyed by the source object itself. Several subscriptions may share a source, and Unsubscribe
    /// removes them together.
    /// </summary>
    private readonly Dictionary<object, List<IDisposable>> _subscriptions = [];
    

    public void Subscribe(object source,
        Action<EventHandler> add, Action<EventHandler> remove,
        EventHandler handler, CancellationToken token)
    {
        Subscribe(source,  add, remove, (object s, EventArgs e) =>
        {
            handler.Invoke(s, e);
            return Task.CompletedTask;
        }, token);
    }

    public void Subscribe(
        object source,
        Action<EventHandler> add, Action<EventHandler> remove, 
        Func<object, EventArgs, Task> asyncHandler, CancellationToken token)
    {
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, token);
        var subscription = new EventQueueSubscription(
            source,
            add,
            remove,
            asyncHandler,
            linkedCts.Token);

        if (!_subscriptions.ContainsKey(source))
            _subscriptions[source] = [];

        _subscriptions[source].Add(subscription);
        _subscriptions[source].Add(linkedCts);
    }

    public void Subscribe<TEventArgs>(object source,
        Action<EventHandler<TEventArgs>> add,
        Action<EventHandler<TEventArgs>> remove,
        Action<object, TEventArgs> handler, CancellationToken token)
    {
        Subscribe(source,  add, remove,(object s, TEventArgs e) =>
        {
            handler.Invoke(s, e);
            return Task.CompletedTask;
        }, token);
    }

    public void Subscribe<TEventArgs>(
        object source,
        Action<EventHandler<TEventArgs>> add,
        Action<EventHandler<TEventArgs>> remove, 
        Func<object, TEventArgs, Task> asyncHandler, CancellationToken token)
    {
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, token);
        var subscription = new EventQueueSubscription<TEventArgs>(
            source,
            add,
            remove,
            asyncHandler,
            linkedCts.Token);

        if (!_subscriptions.ContainsKey(source))
            _subscriptions[source] = [];

        _subscriptions[source].Add(subscription);
        _subscriptions[source].Add(linkedCts);
    }
    

    /// <summary>
    /// An unknown source is ignored.
    /// </summary>
    public void Unsubscribe(object source)
    {
        if (_subscriptions.TryGetValue(source, out var subList))
        {
            foreach (var sub in subList)
                sub.Dispose(); 
            _subscriptions.Remove(source);
        }
    }

    public void Dispose()
    {
        // Cancelling first fires each subscription's registered callback, which detaches its
        // handler and completes its channel. The explicit Dispose calls then run.
        _cts.Cancel();
        foreach (var subList in _subscriptions.Values)
        foreach (var sub in subList)
            sub.Dispose(); // Dispose wraps both Cancel and cleanup

        _subscriptions.Clear();
        _cts.Dispose();
    }
}
