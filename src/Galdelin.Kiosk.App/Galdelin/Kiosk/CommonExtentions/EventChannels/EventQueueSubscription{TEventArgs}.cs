/*
 * Does the same job as EventQueueSubscription, but for EventHandler<TEventArgs> events. The
 * attached handler enqueues a closure that captures the sender and the typed args into an
 * unbounded channel. ProcessEventsAsync awaits those closures one after another until the channel
 * completes or the token is cancelled. Handler errors are logged and skipped, so one failure
 * doesn't stop the queue.
 */
using System.Threading.Channels;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Galdelin.Kiosk.CommonExtentions.EventChannels;

public class EventQueueSubscription<TEventArgs> : IDisposable
{
    public Channel<Func<Task>> Channel { get; }
    public CancellationTokenSource TokenSource { get; }
    public Task ProcessingTask { get; }
    public EventHandler<TEventArgs> Handler { get; }
    /// <summary>
    /// Logs under the non-generic EventQueueSubscription type as its context.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext(typeof(EventQueueSubscription));

    public EventQueueSubscription(object source,
        Action<EventHandler<TEventArgs>> add,
        Action<EventHandler<TEventArgs>> remove, 
        Func<object, TEventArgs, Task> asyncHandler, CancellationToken externalToken)
    {
        _remove = remove;
        Channel = System.Threading.Channels.Channel
            .CreateUnbounded<Func<Task>>();

        TokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalToken);

        Handler = (object sender, TEventArgs args) =>
        {
            Channel.Writer.TryWrite(() => asyncHandler(sender, args));
        };

        add(Handler); 

        TokenSource.Token.Register(() =>
        {
            _remove(Handler);
            Channel.Writer.TryComplete();
        });

        ProcessingTask = ProcessEventsAsync(source, TokenSource.Token);
    }

    private readonly Action<EventHandler<TEventArgs>> _remove;

    private async Task ProcessEventsAsync(object source, CancellationToken token)
    {
        try
        {
            await foreach (var func in Channel.Reader.ReadAllAsync(token))
            {
                try
                {
                    await func();
                }
                catch (Exception e)
                {
                    _logger.Error($"[{source}] handler error: {e}");
                }
            }
        }
        catch (OperationCanceledException)
        {
            _logger.Information($"[{source}] queue cancelled");
        }
    }

    /// <summary>
    /// Removing the handler before completing the channel stops new events first. Cancel then runs
    /// the registered callback, which calls remove a second time and completes the channel again.
    /// </summary>
    public void Dispose()
    {
        _remove(Handler);
        Channel.Writer.TryComplete();
        TokenSource.Cancel();
        TokenSource.Dispose();
    }
}
