/*
 * Base view model that throttles pushes of changed properties to the client and ties background
 * work to the view model's lifetime. Every Changed call feeds a subject, and OnCreatedAsync
 * samples that subject about sixty times a second to call PushUpdates on the task pool. Dispose
 * first runs OnDisposeAsync to completion, then cancels ModelDisposedToken, then signals and
 * completes Destroyed. That signal ends the sampling subscription and any other stream subclasses
 * stop with it.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using DotNetify;
using System;
using System.Collections.Frozen;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels;

public partial class ReactiveVM : BaseVM
{
    #region Fields

    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private readonly Subject<Unit> _destroyed = new();
    /// <summary>
    /// Carries no data; each item only marks that some property changed since the last push.
    /// </summary>
    private readonly Subject<Unit> _debouncedChanges = new();

    private static readonly Type NotifyPropertyChangedType = typeof(INotifyPropertyChanged);

    #endregion

    #region Properties

    /// <summary>
    /// Sends a signal whenever this view model is destroyed.
    /// </summary>
    protected IObservable<Unit> Destroyed => _destroyed;

    protected CancellationToken ModelDisposedToken => _cancellationTokenSource.Token;

    #endregion

    #region Methods

    /// <summary>
    /// Also feeds the sampler, so every property change is eventually pushed without a push per
    /// change.
    /// </summary>
    protected override void Changed(string propertyName)
    {
        base.Changed(propertyName);
        _debouncedChanges.OnNext(Unit.Default);
    }

    protected void NotifyPropertyChanged(object sender, PropertyChangedEventArgs e) => Changed(e.PropertyName);

    protected ReactiveProperty<T> AddProperty<T>(string propertyName, IObservable<T> observable) =>
        AddProperty<T>(propertyName).SubscribeTo(observable);

    public override async Task OnCreatedAsync()
    {
        // Sample emits at most one item per 16.67 ms window; for example, ten changes inside one
        // window produce a single PushUpdates. Windows with no change produce nothing.
        _debouncedChanges
            .Sample(TimeSpan.FromMilliseconds(16.666666666666668))
            .TakeUntil(Destroyed)
            .ObserveOn(TaskPoolScheduler.Default)
            .Subscribe(_ => PushUpdates());

        // Awaited before the base creation step, so subscriptions set up there are in place when
        // creation completes.
        await OnSubscribeAsync();

        await base.OnCreatedAsync();
    }

    protected virtual Task OnDisposeAsync(CancellationToken token)
    {
        return Task.CompletedTask;
    }

    public override void Dispose()
    {
        // The token is still uncancelled here, so cleanup in OnDisposeAsync can finish. It is run
        // synchronously because Dispose cannot be awaited.
        var disposeTask = OnDisposeAsync(ModelDisposedToken);

        disposeTask.RunSync();
        _cancellationTokenSource.Cancel();
        // Completing after the signal ensures later subscribers to Destroyed also finish at once.
        _destroyed.OnNext(Unit.Default);
        _destroyed.OnCompleted();

        base.Dispose();
    }
    #endregion
}

/// <summary>
/// Wraps one property value of a view model and reports that property's name each time the value
/// notifies a change. The value is null when it does not implement INotifyPropertyChanged.
/// </summary>
internal class ReactiveVMProperty : IDisposable
{
    private readonly string _name;

    private readonly INotifyPropertyChanged _value;

    public ReactiveVMProperty(ReactiveVM vm, PropertyInfo propertyInfo)
    {
        _name = propertyInfo.Name;
        _value = propertyInfo.GetValue(vm) as INotifyPropertyChanged;
    }

    public IObservable<string> AsObservable() => _value.Observe().Select(_ => _name);

    /// <summary>
    /// Disposes the wrapped value only when it is IDisposable.
    /// </summary>
    public void Dispose() => (_value as IDisposable)?.Dispose();
}
