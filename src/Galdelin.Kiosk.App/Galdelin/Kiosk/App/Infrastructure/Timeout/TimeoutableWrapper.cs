/*
 * Adapts a view model to ITimeoutable by combining its TimeoutableAttribute with the model's own
 * ITimeoutable implementation, if it has one. The attribute wins: Enabled false makes both
 * callbacks return false, and an attribute Timeout overrides the model's value. Attach registers
 * the wrapper with the timeout context and unregisters it when the view model raises Disposed.
 */
using System.Reactive.Linq;
using Galdelin.Kiosk.Controls;
using DotNetify;

namespace Galdelin.Kiosk.App.Infrastructure.Timeout;

internal class TimeoutableWrapper : ITimeoutable
{
    private readonly TimeoutableAttribute _attribute;

    private readonly BaseVM _instance;

    private readonly ITimeoutable? _timeoutable;

    public TimeoutableWrapper(TimeoutableAttribute attribute, BaseVM instance)
    {
        _attribute = attribute;
        _instance = instance;
        // Null when the view model does not implement ITimeoutable. The callbacks then return
        // true.
        _timeoutable = instance as ITimeoutable;
    }

    public async Task<bool> OnTimeoutAsync()
    {
        if (_attribute.Enabled.HasValue && !_attribute.Enabled.Value)
            return false;

        if (_timeoutable != null)
            return await _timeoutable.OnTimeoutAsync();

        return true;
    }

    public async Task<bool> OnTimeoutMessageAsync()
    {
        if (_attribute.Enabled.HasValue && !_attribute.Enabled.Value)
            return false;

        if (_timeoutable != null)
            return await _timeoutable.OnTimeoutMessageAsync();

        return true;
    }

    public TimeSpan? GetTimeout()
    {
        if (_attribute.Timeout != null)
            return _attribute.Timeout;

        if (_timeoutable != null)
            return _timeoutable.GetTimeout();

        // Null when neither the attribute nor the model supplies a timeout.
        return null;
    }

    public void Attach(ITimeoutContext context)
    {
        context.AttachHandler(this);

        // Captured so the same instance that was attached is the one detached.
        var executor = this;

        Observable
            .FromEventPattern(x => _instance.Disposed += x, x => _instance.Disposed -= x)
            .Take(1)
            .Subscribe(_ =>
            {
                context.DetachHandler(executor);
            });
    }
}
