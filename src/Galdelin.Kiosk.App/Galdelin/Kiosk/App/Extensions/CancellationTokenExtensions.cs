/*
 * A cancellation token as an observable: it yields one value and completes when the token is
 * cancelled (at once if it already is), so subscriptions can end with the component's lifetime
 * (TakeUntil).
 */
using System.Reactive;
using System.Reactive.Linq;

namespace Galdelin.Kiosk.App.Extensions;

public static class CancellationTokenExtensions
{
    public static IObservable<Unit> AsObservable(this CancellationToken token)
        => Observable.Create<Unit>(observer => token.Register(() =>
        {
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }));
}
