/*
 * Extension methods that turn a property of an INotifyPropertyChanged model into a
 * ReactiveProperty. The one-way overloads observe the selected property, drop repeated values and
 * stop at destroySignal. The two-way overloads also subscribe to the resulting property and push
 * its values back, either through a supplied setter or by writing the property through reflection.
 * Every subscription ends at destroySignal, so none outlives the view model that supplies the
 * signal.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;

namespace Galdelin.Kiosk.App.ViewModels.Helpers;

public static class ReactiveBindingHelper
{
    public static ReactiveProperty<T> BindTwoWay<TModel, T>(
        this TModel model,
        Expression<Func<TModel, T>> getterExpression,
        Action<T> setter,
        IObservable<Unit> destroySignal)
        where TModel : INotifyPropertyChanged
    {
        // Repeated model values are dropped before they reach the property, so an unchanged value
        // is not re-emitted to the UI or handed again to the setter.
        var property = model
            .Observe(getterExpression)
            .DistinctUntilChanged()
            .TakeUntil(destroySignal)
            .ToReactiveProperty();

        property.TakeUntil(destroySignal).Subscribe(setter);

        return property;
    }

    public static ReactiveProperty<TDest> BindTwoWay<TModel, TSource, TDest>(
        this TModel model,
        Expression<Func<TModel, TSource>> getterExpression,
        Func<TSource, TDest>? getConverter,
        Action<TDest> setter,
        IObservable<Unit> destroySignal)
        where TModel : INotifyPropertyChanged
    {
        // Without a converter the value is cast through object. This works only when TSource is
        // already TDest. For example, int to long throws InvalidCastException on the first value.
        getConverter ??= s => (TDest)(object)s;

        var property = model
            .Observe(getterExpression)
            .Select(getConverter)
            .DistinctUntilChanged()
            .TakeUntil(destroySignal)
            .ToReactiveProperty();

        // A second DistinctUntilChanged on the write side stops the same converted value from
        // being handed to the setter twice in a row.
        property.TakeUntil(destroySignal).DistinctUntilChanged().Subscribe(setter);

        return property;
    }

    public static ReactiveProperty<T> BindTwoWay<TModel, T>(
        this TModel model,
        Expression<Func<TModel, T>> propertySelector,
        IObservable<Unit> destroySignal) where TModel : INotifyPropertyChanged
    {
        // Checks the selector shape before anything is subscribed. For example, x => x.GetName()
        // is a method call and throws ArgumentException.
        var propertyInfo = GetPropertyInfo(propertySelector);

        var property = model
            .Observe(propertySelector)
            .DistinctUntilChanged()
            .TakeUntil(destroySignal)
            .ToReactiveProperty();

        // Writes back through reflection, so the selected property needs a set accessor.
        // PropertyInfo.SetValue throws when it has none.
        property
            .TakeUntil(destroySignal)
            .Subscribe(value => propertyInfo.SetValue(model, value));

        return property;
    }

    public static ReactiveProperty<T> BindOneWay<TModel, T>(
        this TModel model,
        Expression<Func<TModel, T>> propertySelector,
        IObservable<Unit> destroySignal) where TModel : INotifyPropertyChanged
    {
        // Runs only as a shape check, so a selector that is not a property access fails here in
        // the same way as in the two-way overloads.
        var propertyInfo = GetPropertyInfo(propertySelector);

        var property = model
            .Observe(propertySelector)
            .DistinctUntilChanged()
            .TakeUntil(destroySignal)
            .ToReactiveProperty();

        return property;
    }
    public static ReactiveProperty<TV> BindOneWay<TModel, T,TV>(
        this TModel model,
        Expression<Func<TModel, T>> propertySelector,
        Expression<Func<T, TV>> propertyConverter,
        IObservable<Unit> destroySignal) where TModel : INotifyPropertyChanged
    {
        var propertyInfo = GetPropertyInfo(propertySelector);

        // Repeats are dropped on the raw value before conversion. The converter expression is
        // compiled once per call.
        var property = model
            .Observe(propertySelector)
            .DistinctUntilChanged()
            .Select(propertyConverter.Compile())
            .TakeUntil(destroySignal)
            .ToReactiveProperty();

        return property;
    }

    /// <summary>
    /// Accepts only a body that is a member access whose member is a property. Field access and
    /// method calls throw ArgumentException.
    /// </summary>
    private static System.Reflection.PropertyInfo GetPropertyInfo<TModel, T>(Expression<Func<TModel, T>> expression)
    {
        if (expression.Body is MemberExpression memberExpression &&
            memberExpression.Member is System.Reflection.PropertyInfo propertyInfo)
        {
            return propertyInfo;
        }

        throw new ArgumentException("Expression must be a property access", nameof(expression));
    }
}
