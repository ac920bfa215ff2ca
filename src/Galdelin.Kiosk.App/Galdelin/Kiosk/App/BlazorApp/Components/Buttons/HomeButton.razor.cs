/*
 * Renders the main-menu button as a MainButton with page-size styling and a translated caption.
 * Click action, Disabled and Command are forwarded to MainButton, and DefaultCommand is overridden
 * with a home command.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class HomeButton : BaseButton
{
    /// <summary>
    /// Builds the home command with this component as its argument. HomeIconButton inherits this
    /// override, so both buttons share the same default command.
    /// </summary>
    protected override IButtonCommand DefaultCommand => WindowCommands.HomeCommandCreate(this);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-secondary-2-border " + CssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(6);
            content.AddComponentParameter(7, "Uid", 101);
            content.AddComponentParameter(8, "DefaultValue", "ГОЛОВНЕ МЕНЮ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
