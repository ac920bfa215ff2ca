/*
 * Tells a page (or popup) when all of its components have rendered for the first time. Each
 * component registers when it is initialized and reports its first synchronous and asynchronous
 * render; when every registered component has reported, OnAllSyncReady (then OnAllAsyncReady)
 * is raised, once until the next Reset. One context serves one circuit: a popup resets it over
 * the page, so Reset lets go of the handlers already raised (the page's), and the popup's round
 * does not load the page again; a handler not raised yet waits for the next round.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Context;

public class RenderSyncContext
{
    private readonly object _sync = new();
    private int _registered;
    private int _syncReady;
    private int _asyncReady;
    private bool _syncRaised;
    private bool _asyncRaised;

    public event Action? OnAllSyncReady;

    public event Func<Task>? OnAllAsyncReady;

    public void Reset()
    {
        lock (_sync)
        {
            if (_syncRaised) OnAllSyncReady = null;
            if (_asyncRaised) OnAllAsyncReady = null;
            _registered = _syncReady = _asyncReady = 0;
            _syncRaised = _asyncRaised = false;
        }
    }

    public void Register()
    {
        lock (_sync)
        {
            _registered++;
        }
    }

    public void NotifySyncReady()
    {
        lock (_sync)
        {
            _syncReady++;
            if (_syncRaised || _syncReady < _registered)
            {
                return;
            }

            _syncRaised = true;
        }

        OnAllSyncReady?.Invoke();
    }

    public async Task NotifyAsyncReady()
    {
        lock (_sync)
        {
            _asyncReady++;
            if (_asyncRaised || _asyncReady < _registered)
            {
                return;
            }

            _asyncRaised = true;
        }

        if (OnAllAsyncReady is { } handlers)
        {
            foreach (Func<Task> handler in handlers.GetInvocationList().Cast<Func<Task>>())
            {
                await handler();
            }
        }
    }
}

/// <summary>
/// The same readiness count, registered as a second context of the circuit.
/// </summary>
public class AsyncRenderSyncContext : RenderSyncContext
{
}
