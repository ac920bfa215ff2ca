/*
 * Base for components that keeps one CancellationTokenSource per instance, runs work on the
 * synchronization context captured in OnInitialized, and tracks PropertyChanged, observable and
 * event subscriptions that redraw the component. Cts and Token exist from construction.
 * OnInitialized then captures the context, registers Unloaded and hooks UpdateTrigger. Every
 * subscription helper registers a Token callback that detaches it, so Dispose, by cancelling Cts,
 * tears them down before UnsubscribeAll clears whatever remains in the two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Events.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Base;

/// <summary>
/// Represents a base comoonent where reactive inputs are provided
/// which can be subscribed to without relying on JS-only events like onchange
/// </summary>
public class BaseComponent : BaseRenderAwareComponent, IDisposable, IAsyncDisposable
{
    [Inject]
    private ILoggerFactory LoggerFactory { get; set; }

    /// <summary>
    /// Maps each source to the handlers added through Subscribe or SubscribeState, so Unsubscribe
    /// and UnsubscribeAll can detach them.
    /// </summary>
    private readonly Dictionary<INotifyPropertyChanged, HashSet<PropertyChangedEventHandler>> _subscriptions = new();
    /// <summary>
    /// Maps a caller-chosen key to its event handlers, each stored with the remover needed to
    /// detach it.
    /// </summary>
    private readonly Dictionary<object, HashSet<EventSubscription>> _eventSubscriptions = new();

    public BaseComponent()
    {
        // Cts comes from its field initializer, which runs before this body, so Token is valid in
        // every lifecycle method.
        Token = Cts.Token;
    }

    /// <summary>
    /// Created on first use and named after the derived runtime type; injection must have
    /// completed, so it cannot be used in a constructor.
    /// </summary>
    protected ILogger Logger => _logger ??= LoggerFactory.CreateLogger(this.GetType());

    protected CancellationTokenSource Cts = new CancellationTokenSource();
    private SynchronizationContext? _uiContext;
    private ILogger? _logger;

    [Inject]
    protected IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public string CssClass { get; set; }

    /// <summary>
    /// Gets or sets the callback to be executed when the current text input de value is updated
    /// </summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    [Parameter]
    public INotifyPropertyChanged? UpdateTrigger { get; set; }

    [Parameter]
    public string? UpdateTriggerPropName { get; set; }

    protected CancellationToken Token { get; private set; }

    public bool IsVirtualComponent { get; set; }

    /// <summary>
    /// Set after any render; InvokeJSVoidSafeAsync skips JS calls until then.
    /// </summary>
    public bool IsInitialized { get; private set; } = false;

    protected override void OnInitialized()
    {
        // Whatever context is current during OnInitialized becomes the UI context that
        // InvokeRequired and InvokeOnUiFast compare against.
        _uiContext = SynchronizationContext.Current;
        // Unloaded runs when Cts is cancelled, which Dispose does.
        Token.Register(Unloaded);
        // UpdateTrigger and UpdateTriggerPropName are read only here, so values set later are not
        // subscribed.
        SubscribeUpdateTrigger(UpdateTrigger, UpdateTriggerPropName);

        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Set before the base call, so code reacting to the first render can already invoke JS.
        IsInitialized = true;
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            await OnFirstRenderAsync();
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        IsInitialized = true;
        base.OnAfterRender(firstRender);
        if (firstRender)
        {
            OnFirstRender();
        }
    }

    protected virtual void OnFirstRender()
    { }

    protected virtual Task OnFirstRenderAsync()
    {
        return Task.CompletedTask;
    }

    public virtual void Dispose()
    {
        // Cancelling runs every Token callback synchronously, which detaches handlers, prunes the
        // dictionaries, ends TakeUntil subscriptions and calls Unloaded.
        Cts?.Cancel();
        Cts?.Dispose();

        UnsubscribeAll();
    }

    public virtual ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }

    public virtual void Unloaded() { }

    protected async Task HandleChange<T>(Microsoft.AspNetCore.Components.ChangeEventArgs? e, T currentValue, EventCallback<T> callback)
    {
        try
        {
            // Takes the value as it is when it is already a T and converts it otherwise; for T
            // int, "42" becomes 42, while "abc" throws and the catch below leaves the callback
            // uninvoked.
            var value = e?.Value switch
            {
                T v => v,
                null or "" when Nullable.GetUnderlyingType(typeof(T)) != null => default,
                _ => (T?)Convert.ChangeType(e?.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))
            };
            // The callback fires only on a real change, so sending the current value again raises
            // nothing.
            if (!EqualityComparer<T>.Default.Equals(currentValue, value))
            {
                await callback.InvokeAsync(value);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    protected async Task HandleChange<T>(T newValue, T currentValue, EventCallback<T> callback)
    {
        if (!EqualityComparer<T>.Default.Equals(currentValue, newValue))
        {
            await callback.InvokeAsync(newValue);
        }
    }

    /// <summary>
    /// Invokes a JavaScript function by its identifier and arguments, ensuring the operation is safe and
    /// cancellation-aware.
    /// </summary>
    /// <param name="identifier">The identifier of the JavaScript function to invoke.</param>
    /// <param name="args">An array of arguments to pass to the JavaScript function. Each element must be
    /// serializable by the JS runtime.</param>
    /// <returns>A task that represents the asynchronous operation of invoking the JavaScript function. Errors are ignored
    /// and nothing is invoked before the component has rendered.</returns>
    protected async ValueTask InvokeJSVoidSafeAsync(string identifier, params object[] args)
    {
        try
        {
            // Token is passed so that a pending call is cancelled once the component is disposed.
            if (IsInitialized)
                await JS.InvokeVoidAsync(identifier, Token, args);
        }
        catch (Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// Runs the action inline when already on the captured context and otherwise queues it through
    /// the renderer's InvokeAsync; the returned task completes when the action has run.
    /// </summary>
    public Task InvokeOnUiAsync(Action workItem)
    {
        if (InvokeRequired())
        {
            return InvokeAsync(workItem);
        }

        workItem?.Invoke();
        return Task.CompletedTask;
    }

    public Task InvokeOnUiAsync(Func<Task> workItem)
    {
        if (InvokeRequired())
        {
            return InvokeAsync(workItem);
        }

        return workItem.InvokeSafeAsync();
    }

    /// <summary>
    /// Unlike InvokeOnUiAsync, it posts without waiting and swallows errors; before OnInitialized
    /// has captured a context there is nothing to post to, so the action is dropped.
    /// </summary>
    public void InvokeOnUiFast(Action workItem)
    {
        if (InvokeRequired())
        {
            _uiContext?.Post(_ =>
            {
                try
                {
                    workItem?.Invoke();
                }
                catch
                {
                    // ignore
                }
            }, null);
        }
        else
        {
            workItem?.Invoke();
        }
    }

    /// <summary>
    /// True whenever no context is current or a different one is, which makes it always true before
    /// OnInitialized.
    /// </summary>
    private bool InvokeRequired() => SynchronizationContext.Current == null || SynchronizationContext.Current != _uiContext;

    public void StateHasChangedSafe()
    {
        // Virtual components never redraw through this path.
        if (IsVirtualComponent)
            return;

        try
        {
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Failures of StateHasChanged, such as a call made off the renderer's context, are
            // logged instead of thrown.
            Logger.Error(ex);
        }
    }

    public Task StateHasChangedOnUi() => InvokeOnUiAsync(StateHasChangedSafe);

    /// <summary>
    /// Redraws first, then invokes the OnChanged parameter, then the cascaded ComponentParams
    /// callback; all three share one try, so a failure stops the later steps and is logged.
    /// </summary>
    public async Task NotifyStateChanged()
    {
        try
        {
            await InvokeOnUiAsync(StateHasChangedSafe);
            await OnChanged.SafeInvokeAsync();
            ComponentParams?.OnChanged?.Invoke();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Assigns on whatever thread the observable emits on, then redraws on the UI context; the
    /// subscription is not stored and ends only through TakeUntil on Token.AsObservable().
    /// </summary>
    protected void SubscribeTo<T>(IObservable<T> observable, Action<T> assign)
    {
        observable
            .TakeUntil(Token.AsObservable())
            .Subscribe(value =>
            {
                assign(value);
                InvokeOnUiAsync(StateHasChanged);
            });
    }

    protected void SubscribeState(INotifyPropertyChanged source)
    {
        SubscribeState(source, null);
    }

    /// <summary>
    /// The callback runs on the thread that raised PropertyChanged, before the redraw is queued,
    /// and any property change triggers it.
    /// </summary>
    protected void SubscribeState(INotifyPropertyChanged source, Action? callback)
    {
        Subscribe(source, (src, args) =>
        {
            callback?.Invoke();
            StateHasChangedOnUi();
        });
    }

    /// <summary>
    /// Accepts only a plain member access such as () =&gt; vm.Count and returns without subscribing
    /// for anything else. The member must be a property readable on source, because its value is
    /// read from source by reflection and not from the expression's own target.
    /// </summary>
    protected void SubscribeState<T>(INotifyPropertyChanged source, Expression<Func<T>> propertyExpression, Action<T>? callback = null)
    {
        if (propertyExpression.Body is not MemberExpression memberExpr)
            return;

        var propertyName = memberExpr.Member.Name;

        void handler(object? _, PropertyChangedEventArgs e)
        {
            // Other property names are ignored, so only changes to the chosen property redraw.
            if (e.PropertyName == propertyName)
            {
                var getter = (System.Reflection.PropertyInfo)memberExpr.Member;
                var currentValue = (T)getter.GetValue(source)!;
                callback?.Invoke(currentValue);
                StateHasChangedOnUi();
            }
        }

        source.PropertyChanged += handler;

        // Shares _subscriptions with Subscribe, so Unsubscribe(source) also detaches these
        // handlers.
        if (!_subscriptions.TryGetValue(source, out var set))
        {
            set = new HashSet<PropertyChangedEventHandler>();
            _subscriptions[source] = set;
        }

        set.Add(handler);

        // On cancellation the handler is detached, and the source entry is dropped once its last
        // handler is gone.
        Token.Register(() =>
        {
            source.PropertyChanged -= handler;
            set.Remove(handler);
            if (set.Count == 0)
                _subscriptions.Remove(source);
        });
    }

    /// <summary>
    /// Works like SubscribeTo except that the redraw goes through StateHasChangedSafe, so virtual
    /// components are skipped and errors are logged.
    /// </summary>
    protected void SubscribeState<T>(IObservable<T> source, Action<T> assign)
    {
        source.TakeUntil(Token.AsObservable())
                 .Subscribe(v =>
                 {
                     assign(v);
                     StateHasChangedOnUi();
                 });
    }


    protected void Subscribe(INotifyPropertyChanged source, Action<INotifyPropertyChanged, PropertyChangedEventArgs> callback)
    {
        // Passes the subscribed source rather than sender to the callback; each call adds a new
        // handler, so subscribing twice invokes the callback twice.
        PropertyChangedEventHandler handler = (sender, e) => { callback?.Invoke(source, e); };
        source.PropertyChanged += handler;

        if (!_subscriptions.TryGetValue(source, out var set))
        {
            set = new HashSet<PropertyChangedEventHandler>();
            _subscriptions[source] = set;
        }

        set.Add(handler);

        Token.Register(() =>
        {
            source.PropertyChanged -= handler;
            set.Remove(handler);
            if (set.Count == 0)
                _subscriptions.Remove(source);
        });
    }

    /// <summary>
    /// Detaches every handler recorded for source at once.
    /// </summary>
    protected void Unsubscribe(INotifyPropertyChanged source)
    {
        if (_subscriptions.TryGetValue(source, out var set))
        {
            foreach (var handler in set)
                source.PropertyChanged -= handler;
            _subscriptions.Remove(source);
        }
    }

    /// <summary>
    /// Events cannot be passed as values, so the caller supplies add and remove lambdas such as h
    /// =&gt; bus.Changed += h, and key groups the handlers for UnsubscribeEvent.
    /// </summary>
    protected void SubscribeEvent<T>(
    Action<EventHandler<T>> add,
    Action<EventHandler<T>> remove,
    EventHandler<T> handler,
    object key)
    where T : EventArgs
    {
        add(handler);

        if (!_eventSubscriptions.TryGetValue(key, out var set))
        {
            set = [];
            _eventSubscriptions[key] = set;
        }

        // The stored remover casts the handler back to EventHandler<T>, so UnsubscribeAll can
        // detach it without knowing T.
        set.Add(new EventSubscription(handler, d => remove((EventHandler<T>)d)));

        Token.Register(() =>
        {
            remove(handler);
            set.RemoveWhere(s => ReferenceEquals(s.Handler, handler));
            if (set.Count == 0)
                _eventSubscriptions.Remove(key);
        });
    }

    protected void UnsubscribeEvent<T>(object key, Action<EventHandler<T>> remove)
    where T : EventArgs
    {
        if (_eventSubscriptions.TryGetValue(key, out var set))
        {
            // Handlers whose type is not EventHandler<T> are not passed to remove, and the whole
            // key entry is dropped afterwards.
            foreach (var handler in set.Select(s => s.Handler).OfType<EventHandler<T>>())
                remove(handler);

            _eventSubscriptions.Remove(key);
        }
    }

    /// <summary>
    /// The two loops sit in separate try blocks, so a failure while detaching one kind does not
    /// leave the other kind attached.
    /// </summary>
    protected void UnsubscribeAll()
    {
        try
        {
            foreach (var (notifyObj, handlers) in _subscriptions)
                foreach (var handler in handlers)
                    notifyObj.PropertyChanged -= handler;
            _subscriptions.Clear();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error while unsubscribing PropertyChanged handlers");
        }

        try
        {
            foreach (var (_, set) in _eventSubscriptions)
                foreach (var sub in set)
                    sub.Remove(sub.Handler);
            _eventSubscriptions.Clear();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error while unsubscribing event subscriptions");
        }
    }

    protected void SubscribeUpdateTrigger(INotifyPropertyChanged? updateTrigger, string? updateTriggerPropName = null)
    {
        if (updateTrigger != null)
        {
            Subscribe(updateTrigger, (src, args) =>
            {
                // With no property name every change redraws; with one, such as "Status", only
                // changes to that property do.
                if (string.IsNullOrEmpty(updateTriggerPropName)
                || args.PropertyName == updateTriggerPropName)
                {
                    StateHasChangedOnUi();
                }
            });
        }
    }
}
