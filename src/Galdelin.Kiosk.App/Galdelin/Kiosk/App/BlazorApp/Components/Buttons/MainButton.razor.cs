/*
 * Renders the actual HTML button that most of the other buttons wrap. It binds the class, the
 * disabled state and the click, which goes to the base OnClick handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class MainButton : BaseButton
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", CssClass ?? "");
        builder.AddAttribute(2, "disabled", Disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // A non-empty Text takes priority; ChildContent is rendered only when Text is null or
        // empty, and each branch has its own sequence number.
        if (!string.IsNullOrEmpty(Text))
        {
            builder.AddContent(4, Text);
        }
        else
        {
            builder.AddContent(5, ChildContent);
        }
        builder.CloseElement();
    }
}
