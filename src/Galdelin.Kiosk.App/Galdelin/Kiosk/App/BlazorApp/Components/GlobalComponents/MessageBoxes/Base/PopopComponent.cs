/*
 * Base for popup components. On initialisation it pushes its NeedSyncContext setting (false here)
 * into the cascaded ComponentParams, lets subclasses adjust those params, then resets SyncContext
 * and hooks OnLoaded and OnLoadedAsync to its all-ready events. When the window closes, OnUnloaded
 * runs and any exception it throws is logged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.Base;

public abstract class PopopComponent : BaseComponent, ICloseNotifiable
{
    [Inject] protected IAppUIManager UIManager { get; set; }


    protected override bool NeedSyncContext => false;


    public virtual Task OnTimeout()
    {
        return Task.CompletedTask;
    }

    protected override void OnInitialized()
    {
        SetComponentParams();
        SyncContext.Reset();
        SyncContext.OnAllSyncReady += OnLoaded;
        SyncContext.OnAllAsyncReady += OnLoadedAsync;
        base.OnInitialized();
    }

    protected virtual Task OnLoadedAsync()
    {
        return Task.CompletedTask;
    }

    protected virtual void OnLoaded() { }
    protected virtual void OnUnloaded() { }
    protected virtual void OverrideComponentParams() { }
    private void SetComponentParams()
    {
        if (ComponentParams != null)
        {
            ComponentParams.NeedSyncContext = NeedSyncContext;
            ComponentParams.OnNeedChanges();
        }

        // Subclass overrides run after the base value is set, so they can change it before
        // PushChanges publishes the result.
        OverrideComponentParams();
        ComponentParams?.PushChanges();
    }

    public override void Dispose()
    {
        // Unhooked on dispose so SyncContext no longer calls into a disposed popup.
        SyncContext.OnAllSyncReady -= OnLoaded;
        SyncContext.OnAllAsyncReady -= OnLoadedAsync;
        base.Dispose();
    }

    private void OnUnloadedInternal()
    {
        // A failing OnUnloaded is logged and swallowed, so WindowClosed always returns normally.
        try
        {
            OnUnloaded();
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error in OnUnloaded");
        }
    }
    public virtual void WindowClosing()
    {

    }

    public virtual void WindowClosed()
    {
        OnUnloadedInternal();
    }
}
