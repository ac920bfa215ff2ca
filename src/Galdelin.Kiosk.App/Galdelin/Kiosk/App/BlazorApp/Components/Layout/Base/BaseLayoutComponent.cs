/*
 * Base for layouts that need a cancellation token tied to their lifetime and a re-render on
 * ComponentParams changes. On disposal it unsubscribes and then cancels the token, which runs any
 * callbacks subclasses registered on it, before disposing the source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using CascadingParameters = Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;

public class BaseLayoutComponent : LayoutComponentBase, IAsyncDisposable
{
    [Parameter] public EventCallback OnChanged { get; set; }

    protected CancellationToken Token { get; private set; }

    protected CancellationTokenSource Cts = new();

    public BaseLayoutComponent()
    {
        // The token is captured once at construction, so subclasses can register cleanup on it
        // from OnInitialized onward.
        Token = Cts.Token;
    }

    protected virtual CascadingParameters.ComponentParams ComponentParams { get; set; } = new() { NeedSyncContext = true };

    protected override void OnInitialized()
    {
        ComponentParams.OnChanged += StateHasChanged;
    }

    public ValueTask DisposeAsync()
    {
        ComponentParams.OnChanged -= StateHasChanged;
        Cts?.Cancel();
        Cts?.Dispose();
        
        return ValueTask.CompletedTask;
    }
}
