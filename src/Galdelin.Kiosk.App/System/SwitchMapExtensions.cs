/*
 * Maps each source value to inner work and emits only from the newest; Switch drops the earlier
 * inner stream when a value arrives.
 */
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System;

public static class SwitchMapExtensions {
    /// <summary>
    /// Dropping an inner stream cancels its token: if B arrives before A's task ends, A is
    /// cancelled and only B's result is emitted.
    /// </summary>
    public static IObservable<TV> SwitchMapTo<T, TV>(this IObservable<T> source, Func<CancellationToken, Task<TV>> taskFunc)
        => source.Select(_ => Observable.DeferAsync(async token => Observable.Return(await taskFunc(token)))).Switch();

    public static IObservable<TV> SwitchMapTo<T, TV>(this IObservable<T> source, Func<T, CancellationToken, Task<TV>> taskFunc)
        => source.Select<T, IObservable<TV>>(d => Observable.DeferAsync(async token => Observable.Return(await taskFunc(d, token)))).Switch();

    public static IObservable<TV> SwitchMapTo<T, TV>(this IObservable<T> source, Func<T, IObservable<TV>> taskFunc)
        => source.Select(taskFunc).Switch();

    public static IObservable<TV> SwitchMapTo<T, TV>(this IObservable<T> source, IObservable<TV> target)
        => source.Select(_ => target).Switch();
}
