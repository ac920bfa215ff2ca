/*
 * Renders a back button by wrapping MainButton with page-size, accent-border styling and passing
 * through the click action, disabled state and command. Unless the caller supplies another
 * command, the command is the window back command built by WindowCommands.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class BackButton : BaseButton
    {
        protected override IButtonCommand DefaultCommand => WindowCommands.BackCommandCreate(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MainButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-accent-border btn-back " + CssClass);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            builder.AddComponentParameter(4, "Command", Command);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                // Without caller content, the label falls back to the translated text with id 104.
                if (ChildContent == null)
                {
                    content.OpenComponent<Translate>(6);
                    content.AddComponentParameter(7, "Uid", 104);
                    content.AddComponentParameter(8, "DefaultValue", "НАЗАД");
                    content.CloseComponent();
                }
                else
                {
                    content.AddContent(9, ChildContent);
                }
            }));
            builder.CloseComponent();
        }
    }
}
