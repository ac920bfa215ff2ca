/*
 * Lets callers run optional async handlers without null checks and, where needed, block until
 * async work finishes. The InvokeNullable overloads pick, in order, the task produced by the
 * delegate, then the fallback, then an already completed task, so callers always get something to
 * await. InvokeSafeAsync and InvokeAsync await handlers, the latter each subscriber of a multicast
 * delegate. RunSync and WaitTask turn tasks into blocking calls for synchronous code.
 */
namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

public static class TaskHelper
{
    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task InvokeNullable(this Func<Task>? task, Task? defaultTask = null)
    {
        var t = task?.Invoke();
        // A delegate that returns null also falls through to the fallback: with task = () => null
        // and defaultTask = d, d is returned.
        return t ?? defaultTask ?? Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task InvokeNullable(this Task? task, Task? defaultTask = null)
    {
        return task ?? defaultTask ?? Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task<T> InvokeNullable<T>(this Func<Task<T>>? task, Task<T>? defaultTask = null)
    {
        var t = task?.Invoke();
        // When neither a task nor a fallback exists, the result is default(T): null for reference
        // types, 0 for int.
        return t ?? defaultTask ?? Task.FromResult<T>(default);
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task InvokeNullable<TArg>(this Func<TArg, Task>? task, TArg arg, Task<TArg>? defaultTask = null)
    {
        var t = task?.Invoke(arg);
        return t ?? defaultTask ?? Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task InvokeNullable<TArg, TArg1>(this Func<TArg, TArg1, Task>? task, TArg arg, TArg1 arg1, Task<TArg>? defaultTask = null)
    {
        var t = task?.Invoke(arg, arg1);
        return t ?? defaultTask ?? Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task<T> InvokeNullable<T>(this Func<Task<T>>? task, Func<Task<T>>? defaultTask)
    {
        // Unlike the Task-taking overloads, the fallback delegate is invoked only when the first
        // delegate is null or returns null, so its work never starts otherwise.
        return task?.Invoke() 
               ?? defaultTask?.Invoke() 
               ?? Task.FromResult<T>(default);
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultTask"></param>
    /// <returns></returns>
    public static Task InvokeNullable(this Func<Task>? task, Func<Task>? defaultTask)
    {
        return task?.Invoke()
               ?? defaultTask?.Invoke()
               ?? Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or default
    /// </summary>
    /// <param name="task"></param>
    /// <param name="defaultAction"></param>
    /// <returns></returns>
    public static Task InvokeNullable(this Func<Task>? task, Action? defaultAction)
    {
        var invokedTask = task?.Invoke();

        if (invokedTask is not null)
            return invokedTask;

        // Task.Run runs the fallback action on a thread pool thread, and its exceptions surface
        // through the returned task rather than here.
        return defaultAction is not null ? Task.Run(defaultAction) : Task.CompletedTask;
    }

    /// <summary>
    /// Fast task or wait
    /// </summary>
    /// <param name="task"></param>
    /// <returns></returns>
    public static async Task InvokeSafeAsync(this Func<Task>? task)
    {
        if (task is not null)
            await task();
    }

    /// <summary>
    /// Invoke all task handlers and wait for execute 
    /// </summary>
    /// <param name="handlers"></param>
    /// <returns></returns>
    public static async Task InvokeAsync(this Func<Task>? handlers)
    {
        if (handlers is null)
            return;

        var invocationList = handlers.GetInvocationList();
        // Invoking a multicast Func<Task> directly would return only the last subscriber's task,
        // so each handler is called separately and all the tasks are awaited together. ToArray
        // starts every handler before the await; a handler that throws synchronously stops the
        // loop, so later handlers are not called.
        var task = invocationList.Cast<Func<Task>>().Select(handler => handler()).ToArray();
        await Task.WhenAll(task);
    }

    /// <summary>
    /// Launch the task synchronously. Not recomended!
    /// </summary>
    /// <param name="task"></param>
    public static void RunSync(this Task task, CancellationToken token = default)
    {
        // The calling thread blocks until the task completes, and GetResult rethrows the task's
        // own exception rather than an AggregateException. The token only stops Task.Run from
        // starting the wrapper; it does not cancel the task being waited on.
        Task.Run(async () =>
        {
                    await task.ConfigureAwait(false);
        }, token).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Launch the task synchronously and get result. Not recomended!
    /// </summary>
    /// <param name="task"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T RunSync<T>(this Task<T> task, CancellationToken token = default)
    {
        return Task.Run(async () =>
        {
            return await task.ConfigureAwait(false);
        }, token).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Launch the function synchronously. Not recomended!
    /// </summary>
    /// <param name="func"></param>
    public static void RunSync(this Func<Task> func, CancellationToken token = default)
    {
        // The function starts on a thread pool thread, so its awaits do not resume on the blocked
        // caller's synchronization context.
        Task.Run(func, token).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Launch the function synchronously and get result. Not recomended!
    /// </summary>
    /// <param name="func"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T RunSync<T>(Func<Task<T>> func, CancellationToken token = default)
    {
        return  Task.Run(func, token).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waiting for a task, pretending that the task is synchronous. Not recomended!
    /// </summary>
    /// <param name="task"></param>
    /// <returns></returns>
    public static void WaitTask(this Task task)
    {
        // No thread pool hop here: the calling thread blocks on the task directly.
        task.ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waiting for a task, pretending that the task is synchronous. Not recomended!
    /// </summary>
    /// <param name="task"></param>
    /// <returns></returns>
    public static T WaitTask<T>(this Task<T> task)
    {
        return task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
