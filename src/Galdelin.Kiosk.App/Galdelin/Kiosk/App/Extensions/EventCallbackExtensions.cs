/*
 * Extension methods that invoke Blazor event callbacks only when a delegate is bound, so an unset
 * callback parameter does nothing. The Sync variants pass the invocation task to RunSync instead
 * of returning it.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.Extensions;

public static class EventCallbackExtensions
{
    public static async Task SafeInvokeAsync<T>(this EventCallback<T> callback, T arg)
    {
        if (callback.HasDelegate)
            await callback.InvokeAsync(arg);
    }

    /// <summary>
    /// Runs the callback task through RunSync, for callers that cannot await.
    /// </summary>
    public static void SafeInvokeSync<T>(this EventCallback<T> callback, T arg)
    {
        if (callback.HasDelegate)
            callback.InvokeAsync(arg).RunSync();
    }

    public static async Task SafeInvokeAsync(this EventCallback callback)
    {
        if (callback.HasDelegate)
            await callback.InvokeAsync();
    }

    public static void SafeInvokeSync(this EventCallback callback)
    {
        if (callback.HasDelegate)
            callback.InvokeAsync().RunSync();
    }
}
