/*
 * Renders the small green checkbox used inside the content checkbox: a label that holds a native
 * checkbox input and an empty styled span that draws the box.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox
{
    public class GreenCheckbox : CheckBoxBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Unlike the other small checkbox, Disabled adds no class to the outer div. Only the
            // input itself is disabled.
            builder.AddAttribute(1, "class", "green-checkbox small-checkbox " + CssClass);
            builder.AddAttribute(2, "b-ckdakko9wl");

            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "b-ckdakko9wl");

            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "checkbox");
            builder.AddAttribute(7, "disabled", Disabled);
            builder.AddAttribute(8, "checked", IsChecked);
            // Changes go through the inherited HandleChange along with the current value and the
            // change callback.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleChange<bool>(e, IsChecked, IsCheckedChanged)));
            builder.AddAttribute(10, "b-ckdakko9wl");
            builder.CloseElement();

            builder.AddMarkupContent(11, "\n        <span class=\"checkbox-box\" b-ckdakko9wl></span>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
