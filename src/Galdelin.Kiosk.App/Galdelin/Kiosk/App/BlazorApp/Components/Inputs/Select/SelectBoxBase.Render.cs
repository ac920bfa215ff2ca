/*
 * Renders the drop-down as a select element. Each option's value is its index in Items rather than
 * the TValue itself, which lets any TValue type work. SelectedIndex picks the option to show as
 * selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select
{
    public class SelectBox<TValue> : SelectBoxBase<TValue>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "select");
            // For example, with items A, B and C and Value equal to B's value, this is 1 and
            // option 1 shows as selected.
            __builder.AddAttribute(1, "value", SelectedIndex);
            __builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            __builder.AddAttribute(3, "class", "form-select");
            __builder.AddAttribute(4, "disabled", Disabled);
            __builder.AddAttribute(5, "b-krazz3shgy");
            for (var i = 0; i < Items.Count; i++)
            {
                __builder.OpenElement(6, "option");
                __builder.AddAttribute(7, "value", i);
                __builder.AddAttribute(8, "b-krazz3shgy");
                __builder.AddContent(9, Items[i].Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
