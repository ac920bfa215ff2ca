/*
 * Renders a numeric key as a button that shows its Value, or ChildContent when given, with Text
 * and TextFragment in a sub-description below it. It has no shift or alternate logic. Presses go
 * through the base class, which reports the raw Value and KeyAction.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives
{
    /// <summary>
    /// Nömrə düyməsi.
    /// </summary>
    public class KeyboardNumberButton : KeybordButtonBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", "number-key number-key-dark " + CssClass);
            __builder.AddAttribute(2, "disabled", Disabled);
            // Both mousedown and click are bound, and the base class runs the press for only the
            // one matching the configured ClickHandlerType.
            __builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseDownAsync));
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickedAsync));
            __builder.AddAttribute(5, "b-p28wy6o7qs");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "b-p28wy6o7qs");
            if (ChildContent != null)
            {
                __builder.AddContent(8, ChildContent);
            }
            else
            {
                // The raw Value is shown here and is also the value the base OnClickAsync reports.
                __builder.AddContent(9, Value);
            }
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "sub-description");
            __builder.AddAttribute(12, "b-p28wy6o7qs");
            __builder.AddContent(13, Text);
            __builder.AddMarkupContent(14, "\n            ");
            __builder.AddContent(15, TextFragment);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
