/*
 * Runs every handler attached to an async multicast delegate, either one at a time or all at once,
 * by walking the delegate's invocation list. The serial methods await each handler before starting
 * the next, so a throwing handler stops the ones after it. The parallel methods start every
 * handler and await Task.WhenAll, which faults if any handler faults. A null delegate returns at
 * once.
 */
namespace Galdelin.Kiosk.CommonExtentions.Events;

public static class EventExtensions
{
    public static async Task InvokeAsyncSerially<TArgs>(
        this Func<TArgs, Task>? eventHandler,
        TArgs args)
    {
        if (eventHandler == null)
            return;

        var handlers = eventHandler.GetInvocationList();
        foreach (var handler in handlers)
        {
            if (handler is Func<TArgs, Task> typedHandler)
            {
                await typedHandler.Invoke(args);
            }
        }
    }
    public static async Task InvokeAsyncParallel<TArgs>(
        this Func<TArgs, Task>? eventHandler,
        TArgs args)
    {
        if (eventHandler == null)
            return;

        var handlers = eventHandler.GetInvocationList();
        // Select is lazy, so the handlers only start when Task.WhenAll enumerates the sequence.
        var tasks = handlers
            .OfType<Func<TArgs, Task>>()
            .Select(h => h.Invoke(args));

        await Task.WhenAll(tasks);
    }
    public static async Task InvokeAsyncSerially(
        this Func<Task>? eventHandler)
    {
        if (eventHandler == null)
            return;

        var handlers = eventHandler.GetInvocationList();
        foreach (var handler in handlers)
        {
            if (handler is Func<Task> typedHandler)
            {
                await typedHandler.Invoke();
            }
        }
    }

    public static async Task InvokeAsyncParallel(
        this Func<Task>? eventHandler)
    {
        if (eventHandler == null)
            return;

        var handlers = eventHandler.GetInvocationList();
        var tasks = handlers
            .OfType<Func<Task>>()
            .Select(h => h.Invoke());

        await Task.WhenAll(tasks);
    }
}
