/*
 * Reports each component to the injected RenderSyncContext: it registers in OnInitialized, then
 * calls NotifySyncReady after the first synchronous render and NotifyAsyncReady after the first
 * asynchronous one. Components opt out through the cascaded ComponentParams or by overriding
 * NeedSyncContext.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Context;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Base;

public abstract class BaseRenderAwareComponent : ComponentBase
{
    [Inject]
    protected RenderSyncContext SyncContext { get; set; } = default!;

    [CascadingParameter(Name = "ComponentParams")]
    public ComponentParams? ComponentParams { get; set; }

    /// <summary>
    /// The cascaded value wins, so an override returning false is ignored while ComponentParams is
    /// present with its default of true.
    /// </summary>
    public bool GetNeedSyncContext => ComponentParams?.NeedSyncContext ?? NeedSyncContext;

    protected override void OnInitialized()
    {
        if (GetNeedSyncContext)
        {
            SyncContext.Register();
        }

    }

    /// <summary>
    /// Derived components can override this property to disable synchronization.
    /// </summary>
    protected virtual bool NeedSyncContext => true;

    protected override void OnAfterRender(bool firstRender)
    {
        // Errors from the base call and from the notifications are swallowed, so rendering
        // continues.
        try
        {
            base.OnAfterRender(firstRender);
        }
        catch (Exception)
        {
        }

        // Only handle once per first render
        try
        {
            if (firstRender && GetNeedSyncContext)
            {
                SyncContext.NotifySyncReady(); // <--- sync notification
            }
        }
        catch (Exception)
        {
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            await base.OnAfterRenderAsync(firstRender);
        }
        catch (Exception)
        {
        }

        // Only handle once per first render
        try
        {
            if (firstRender && GetNeedSyncContext)
            {
                var type = GetType();
                // Awaited, so the first OnAfterRenderAsync completes only after the context has
                // been notified.
                await SyncContext.NotifyAsyncReady();
            }
        }
        catch (Exception)
        {
        }
    }
}
