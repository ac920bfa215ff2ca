/*
 * Settings cascaded as ComponentParams; OnNeedChanges marks pending changes, and PushChanges
 * invokes OnChanged once and clears the mark until the next OnNeedChanges.
 */
using System;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;

public class ComponentParams
{
    public bool UseTextHeader { get; set; }
    public bool UseSingleLineHeader { get; set; }
    public bool HasChanges { get; private set; }
    public void OnNeedChanges()
    {
        HasChanges = true;
    }
    public void PushChanges()
    {
        if (HasChanges)
        {
            HasChanges = false;
            OnChanged?.Invoke();
        }
    }
    public Action? OnChanged { get; set; }
    public bool NeedSyncContext { get; set; } = true;
}
