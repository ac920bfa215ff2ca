/*
 * Maps each source value to work that starts only after the previous one completes, keeping
 * results in source order.
 */
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System;

public static class ConcatMapExtensions {
    public static IObservable<TV> ConcatMapTo<T, TV>(this IObservable<T> source, Func<CancellationToken, Task<TV>> taskFunc)
        => source.Select(_ => Observable.DeferAsync(async token => Observable.Return(await taskFunc(token)))).Concat();

    /// <summary>
    /// The same target is resubscribed for every source value.
    /// </summary>
    public static IObservable<TV> ConcatMapTo<T, TV>(this IObservable<T> source, IObservable<TV> target)
        => source.Select(_ => target).Concat();
}
