/*
 * Activator button whose ActivateCommand, set in the constructor, runs OnClickInternal, while the
 * rendered button calls the inherited HandleClick. OnClickInternal tries the click action first,
 * then the command's Execute callback. Only when neither has a delegate does it show the service
 * menu through the injected UI manager.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class MenuActivatorButton : BaseActivatorButton
{
    [Inject]
    IAppUIManager UIManager { get; set; }

    public MenuActivatorButton()
    {
        ActivateCommand = EventCallback.Factory.Create(this, OnClickInternal);
    }

    async Task OnClickInternal()
    {
        if (OnClickAction.HasDelegate)
        {
            await OnClickAction.InvokeAsync();
        }
        else if (Command?.Execute.HasDelegate == true)
        {
            await Command.Execute.InvokeAsync();
        }
        else
        {
            UIManager.ShowServiceMenu();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "transparent-btn " + CssClass);
        builder.AddAttribute(2, "disabled", Disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleClick)));
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
