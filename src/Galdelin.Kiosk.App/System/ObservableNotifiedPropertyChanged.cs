/*
 * Turns change notifications into streams of current state. An object or list is re-emitted on
 * each event, while a selected property is emitted only on events naming it; every stream begins
 * with the current state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace System;

/// <summary>  
/// Publish notified property change as RxProperty, :raises observable pattern from INotifiedPropertyChanged  
/// http://stackoverflow.com/questions/14487075/how-to-raise-events-for-properties-when-a-property-is-changed  
/// NOTE: This don't check whether event.PropertyName was string.Empty.  
/// </summary>  
public static class ObservableNotifiedPropertyChanged {
    /// <summary>  
    /// Notify property changed as an IObservable<T>. Emits the instance of the calling object first.  
    /// </summary>  
    public static IObservable<T> Observe<T>(this T npc) where T : INotifyPropertyChanged {
        // Each subscriber attaches its own handler and receives the same instance each time.
        return Observable
              .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                   x => npc.PropertyChanged += x,
                   x => npc.PropertyChanged -= x)
              .Select(_ => npc)
              .StartWith(npc);
    }

    /// <summary>  
    /// Notify property changed as IObservable<TV>. Emits the current value of the expression first.  
    /// </summary>  
    public static IObservable<TV> Observe<T, TV>(
        this T npc, Expression<Func<T, TV>> expression) where T : INotifyPropertyChanged {
        MemberExpression me;
        // Accepts x => x.Prop and forms where the member access is wrapped in a conversion, such
        // as boxing to object.
        switch (expression.Body.NodeType) {
            case ExpressionType.Convert:
                me = ((UnaryExpression)expression.Body).Operand as MemberExpression;
                break;
            case ExpressionType.MemberAccess:
                me = expression.Body as MemberExpression;
                break;
            default:
                throw new ArgumentException("Expression type not supported", "expression");
        }

        // Events are filtered by this name alone, so x => x.A.B reacts to npc raising a change for
        // B.
        var propertyName = me.Member.Name;
        var accessor = expression.Compile();

        // The first value is read once when Observe is called, not per subscription; a change from
        // 3 to 3 emits nothing, and Replay(1).RefCount shares one handler and replays the latest
        // value to late subscribers.
        return Observable
              .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                   x => npc.PropertyChanged += x,
                   x => npc.PropertyChanged -= x)
              .Where(o => string.Equals(o.EventArgs.PropertyName, propertyName))
              .Select(_ => accessor(npc))
              .StartWith(accessor(npc))
              .DistinctUntilChanged()
              .Replay(1)
              .RefCount();
    }

    public static IObservable<BindingList<T>> Observe<T>(this BindingList<T> list) {
        return Observable
              .FromEventPattern<ListChangedEventHandler, ListChangedEventArgs>(
                   x => list.ListChanged += x,
                   x => list.ListChanged -= x)
              .Select(_ => list)
              .StartWith(list);
    }

    public static IObservable<IEnumerable<T>> Observe<T>(
        this IEnumerable<T> collection) where T : INotifyPropertyChanged {
        // Items are copied, so later changes to collection are not seen; BindingList hooks each
        // item's PropertyChanged and raises ListChanged, re-emitting the whole list.
        return new BindingList<T>(collection.ToList()) {
                  RaiseListChangedEvents = true
              }
              .Observe();
    }
}
