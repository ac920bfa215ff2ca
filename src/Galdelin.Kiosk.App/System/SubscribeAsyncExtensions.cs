/*
 * Starts a task for every source value without waiting for earlier ones, so tasks may overlap, and
 * discards their results; a failed task is dropped and later values still start theirs.
 */
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System;

public static class SubscribeAsyncExtensions {
    /// <summary>
    /// Disposing the returned subscription cancels the token of every task still running.
    /// </summary>
    public static IDisposable SubscribeAsync<T, TV>(this IObservable<T> source, Func<CancellationToken, Task<TV>> taskFunc)
#pragma warning disable CS8621
        => source.SelectMany(_ => Observable.DeferAsync(async token => Observable.Return(await taskFunc(token))).Catch(Observable.Empty<TV>()))
#pragma warning restore CS8621
                 .Subscribe();

    /// <summary>
    /// Passes each source value to the task.
    /// </summary>
    public static IDisposable SubscribeAsync<T, TV>(this IObservable<T> source, Func<T, CancellationToken, Task<TV>> taskFunc)
#pragma warning disable CS8621
        => source.SelectMany(value => Observable.DeferAsync(async token => Observable.Return(await taskFunc(value, token))).Catch(Observable.Empty<TV>()))
#pragma warning restore CS8621
                 .Subscribe();
}
