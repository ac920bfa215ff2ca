/*
 * Draws a radio-style choice as a MainButton with a fixed light selection class, with a radio icon
 * placed to the left of the caller's ChildContent in a horizontal stack. Disabled, OnClickAction
 * and Command are passed straight through. DisabledChanged is forwarded, so a disabled-state
 * change reported by MainButton reaches this component's parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class RadioButton : BaseButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MainButton>(0);
            // The class list is a fixed literal, so the CssClass parameter inherited from
            // BaseButton has no effect on this button.
            __builder.AddComponentParameter(1, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("btn-base btn-page-size btn-select-light"));
            __builder.AddComponentParameter(2, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddComponentParameter(3, "DisabledChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, DisabledChanged)));
            __builder.AddComponentParameter(4, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            __builder.AddComponentParameter(5, "Command", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.Controls.Commands.IButtonCommand>(Command));
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "stack-panel-horizontal content-block");
                __builder2.AddAttribute(9, "b-ugktjtj5a2");
                // The icon markup is emitted before ChildContent, which keeps it first in the
                // horizontal stack whatever the caller supplies.
                __builder2.AddMarkupContent(10, "<div class=\"radio-btn-icon\" b-ugktjtj5a2></div>\n        ");
                __builder2.AddContent(11, ChildContent);
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
