/*
 * Wraps MainButton with page-size, solid-green styling and forwards the click action, the disabled
 * state, its change callback, the command and the child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class GreenSolidButton : BaseButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MainButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-green-silid " + CssClass);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            builder.AddComponentParameter(4, "DisabledChanged", EventCallback.Factory.Create<bool>(this, DisabledChanged));
            // ChildContent is handed over directly rather than wrapped in a new fragment, so a
            // null value reaches MainButton as null.
            builder.AddComponentParameter(5, "ChildContent", ChildContent);
            builder.AddComponentParameter(6, "Command", Command);
            builder.CloseComponent();
        }
    }
}
