/*
 * Base for buttons that run an OnClickAction callback, an IButtonCommand or both, and fall back to
 * a subclass's DefaultCommand when neither is given. The disabled state combines the Disabled
 * parameter with the command's CanExecute.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public abstract class BaseButton : BaseComponent
{
    [Inject] public IWindowCommands WindowCommands { get; set; }

    [Parameter] public EventCallback OnClickAction { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<bool> DisabledChanged { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public IButtonCommand Command { get; set; }


    /// <summary>
    /// With no command, CanExecute counts as true, so only the Disabled parameter can disable the
    /// button.
    /// </summary>
    protected virtual bool IsDisabled => Disabled || !(Command?.CanExecute ?? true);

    protected virtual IButtonCommand DefaultCommand { get; }

    protected override Task OnInitializedAsync()
    {
        // DefaultCommand is used only when neither a callback nor a Command was passed in.
        if (!OnClickAction.HasDelegate && Command == null)
        {
            if (!OnClickAction.HasDelegate)
                Command = DefaultCommand;
        }

        return base.OnInitializedAsync();
    }
    public async Task OnClick(MouseEventArgs args)
    {
        if (OnClickAction.HasDelegate)
        {
            await OnClickAction.InvokeAsync();
        }

        // When both are set, the callback runs first and the command's Execute runs after it, both
        // on the same click.
        if (Command?.Execute.HasDelegate == true)
        {
            await Command.Execute.InvokeAsync();
        }
    }
}
