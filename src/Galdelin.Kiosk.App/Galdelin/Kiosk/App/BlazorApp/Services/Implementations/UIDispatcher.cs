/*
 * Holds two delegates, supplied through SetDispatcher, that run work items on the screen's thread.
 * Until they are set, or after DisposeAsync clears them, both InvokeAsync overloads drop the work
 * item and return a completed task.
 */
using Galdelin.Kiosk.Common.Interfaces;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;

public class UIDispatcher : IUIDispatcher, IAsyncDisposable
{
    private Func<Action, Task>? _invokeAction;
    private Func<Func<Task>, Task>? _invokeFunc;

    public void SetDispatcher(
        Func<Action, Task> invokeAction,
        Func<Func<Task>, Task> invokeFunc)
    {
        _invokeAction = invokeAction;
        _invokeFunc = invokeFunc;
    }

    public Task InvokeAsync(Action workItem)
    {
        // In this case the work item never runs, and the caller cannot tell it was skipped.
        if (_invokeAction is null)
            return Task.CompletedTask;

        return _invokeAction(workItem);
    }

    public Task InvokeAsync(Func<Task> workItem)
    {
        if (_invokeFunc is null)
            return Task.CompletedTask;

        return _invokeFunc(workItem);
    }
    
    public ValueTask DisposeAsync()
    {
        _invokeAction = null;
        _invokeFunc = null;
        return ValueTask.CompletedTask;
    }
}
