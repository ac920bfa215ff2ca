/*
 * Wraps MainButton with page-size, green-border styling and forwards the click action, the
 * disabled state and the command, without a DisabledChanged callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class GreenBorderButton : BaseButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MainButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-secondary-2-border " + CssClass);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            builder.AddComponentParameter(4, "Command", Command);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                // Passes the caller's content through unchanged; with no content, the button
                // renders empty.
                content.AddContent(6, ChildContent);
            }));
            builder.CloseComponent();
        }
    }
}
