/*
 * A synchronization context with one named background thread of its own: Post queues the callback,
 * Send queues it and waits (or runs it at once when called on that thread). Dispose lets the
 * thread finish the queued callbacks and end.
 */
using System.Collections.Concurrent;

namespace Galdelin.Kiosk.Utilities.Common.Threading;

public sealed class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext<SingleThreadSynchronizationContext>();
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State, ManualResetEventSlim? Done)> _queue = new();
    private readonly Thread _thread;

    public SingleThreadSynchronizationContext(string name)
    {
        _thread = new Thread(Run) { Name = name, IsBackground = true };
        _thread.Start();
    }

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state, null));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (Thread.CurrentThread == _thread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        _queue.Add((d, state, done));
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state, done) in _queue.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{Thread}: {Message}", _thread.Name, ex.Message);
            }
            finally
            {
                done?.Set();
            }
        }
    }

    public void Dispose()
    {
        _queue.CompleteAdding();
        if (Thread.CurrentThread != _thread)
            _thread.Join();
    }
}
