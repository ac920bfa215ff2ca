/*
 * Base component for pop-ups with a typed Model parameter, linking the close, timeout and unload
 * events of PopopComponent to the matching callbacks on the model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

public class PopupBase<TModel> : PopopComponent
    where TModel : BasePopupModel
{
    [Parameter] public TModel Model { get; set; }

    public virtual async Task OnClose()
    {
        await Model.OnClose.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model, true);
        }
    }
    
    public override async Task OnTimeout()
    {
        // The model's handler is awaited to completion before the base timeout handling starts.
        await Model.OnTimeout.SafeInvokeAsync();
        await base.OnTimeout();
    }
    
    protected override void OnUnloaded()
    {
        // The base unload handling runs first, then the model's callback runs synchronously.
        base.OnUnloaded();
        Model.OnUnloadAction.SafeInvokeSync();
    }
}
