/*
 * Invokes Blazor event callbacks only when a delegate is bound, so unbound callbacks are skipped
 * instead of invoked.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class EventCallbackHelper
{
    public static async Task SafeInvokeAsync( EventCallback callback ) {
        if ( callback.HasDelegate ) await callback.InvokeAsync();
    }

    public static async Task SafeInvokeAsync<T>( EventCallback<T> callback, T arg ) {
        if ( callback.HasDelegate ) await callback.InvokeAsync( arg );
    }
}
