/*
 * Renders a small checkbox as a label that wraps a native checkbox input and a styled box span.
 * The disabled class is added to the outer div when Disabled is set.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox
{
    public class RestCheckBox : CheckBoxBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "green-checkbox small-checkbox " + CssHelper.Combine(CssClass, CssHelper.IfTrue(Disabled, "disabled", null)));
            builder.OpenElement(2, "label");

            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "disabled", Disabled);
            builder.AddAttribute(6, "checked", IsChecked);
            // Change events are passed to the inherited HandleChange together with the current
            // IsChecked and the IsCheckedChanged callback. This component sets no state itself.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleChange<bool>(e, IsChecked, IsCheckedChanged)));
            builder.CloseElement();

            builder.AddMarkupContent(8, "\n        <span class=\"checkbox-box\"></span>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
