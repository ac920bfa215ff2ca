/*
 * Turns an EventHandler event into a serial queue. The handler attached through add writes a
 * closure into an unbounded channel, and a background loop reads and awaits those closures one at
 * a time. The loop logs handler exceptions and carries on. Cancelling the linked token detaches
 * the handler and completes the channel. Dispose does the same and then cancels the token.
 */
using System.Threading.Channels;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Galdelin.Kiosk.CommonExtentions.EventChannels;

public class EventQueueSubscription : IDisposable
{
    public EventHandler Handler { get; }
    public Channel<Func<Task>> Channel { get; }
    public CancellationTokenSource TokenSource { get; }
    public Task ProcessingTask { get; }
    private readonly ILogger _logger = Log.ForContext(typeof(EventQueueSubscription));

    public EventQueueSubscription(object source, Action<EventHandler> add, Action<EventHandler> remove,
        Func<object, EventArgs, Task> asyncHandler, CancellationToken externalToken)
    {
        _remove = remove;
        
        Channel = System.Threading.Channels.Channel
            .CreateUnbounded<Func<Task>>();

        TokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalToken);

        Handler = (sender, args) =>
        {
            // TryWrite on an unbounded channel fails only after the channel is completed, so
            // events raised after shutdown are dropped.
            Channel.Writer.TryWrite(() => asyncHandler(sender, args));
        };

        add(Handler); 

        TokenSource.Token.Register(() =>
        {
            _remove(Handler); 
            Channel.Writer.TryComplete();
        });

        // Started last, after the handler is attached and the cancellation callback is registered.
        ProcessingTask = ProcessEventsAsync(source, TokenSource.Token);
    }

    private readonly Action<EventHandler> _remove;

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
            // ReadAllAsync throws when the token is cancelled even if items are still queued, so
            // those pending events never run.
            _logger.Information($"[{source}] queue cancelled");
        }
    }

    public void Dispose()
    {
        _remove(Handler); 
        Channel.Writer.TryComplete();
        TokenSource.Cancel();
        TokenSource.Dispose();
    }
}
