/*
 * Renders the popup close button by wrapping MainButton with close-popup styling and forwarding
 * the click action, the disabled state, its change callback and the command.
 */
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class ClosePopupButton : BaseButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MainButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddComponentParameter(2, "CssClass", "btn-base close-popup-btn-size close-popup-btn " + CssClass);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            builder.AddComponentParameter(4, "DisabledChanged", EventCallback.Factory.Create<bool>(this, DisabledChanged));
            builder.AddComponentParameter(5, "Command", Command);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                // Always shows the cross icon; any ChildContent given to this button is not
                // rendered.
                content.AddMarkupContent(7, "<div class=\"close-popup-btn-cross-icon\"></div>");
            }));
            builder.CloseComponent();
        }
    }
}
