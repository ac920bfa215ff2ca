/*
 * Shows a read-only field as a row of two translated labels: the field's display name on the left
 * and its value on the right. It has no inputs, callbacks or state of its own, and it only
 * re-renders when its parent passes it a new Input.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components
{
    public class InfoDataComponent : BaseComponent
    {
        [Parameter]
        public InfoData Input { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When Input is null, nothing is rendered, not even the wrapping div, so this row
            // takes up no space in the form.
            if (Input != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "info-data-block");
                __builder.AddAttribute(2, "b-f5ivon0xhn");
                // Both labels go through Translate, so a value that matches a translation key is
                // shown translated, the same as the caption. "col-1" and "col-2" place the caption
                // and the value in two columns.
                __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(3);
                __builder.AddComponentParameter(4, "CssClass", "col-1");
                __builder.AddComponentParameter(5, "Message", Input.DisplayValue);
                __builder.CloseComponent();
                __builder.AddMarkupContent(6, "\n        ");
                __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(7);
                __builder.AddComponentParameter(8, "CssClass", "col-2");
                __builder.AddComponentParameter(9, "Message", Input.Value);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
