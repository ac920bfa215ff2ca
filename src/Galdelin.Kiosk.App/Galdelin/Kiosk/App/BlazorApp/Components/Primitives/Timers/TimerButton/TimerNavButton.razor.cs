/*
 * Wraps a MainButton in a div and shows the remaining seconds of BaseTimer as the button label, so
 * a navigation button can count down while still accepting a tap. The click is forwarded through
 * the inherited OnClickAction callback. CssClass styles the button, while ContainerCssClass styles
 * the outer div.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.TimerButton
{
    public class TimerNavButton : BaseTimer
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("", ContainerCssClass));
            __builder.AddAttribute(2, "b-tunfs0lzly");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(3);
            __builder.AddComponentParameter(4, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            __builder.AddComponentParameter(5, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base transperrent-green-border-btn", CssClass)));
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // TotalSeconds is a double built from whole seconds, so a value of 45 is shown as
                // 45 with no fraction.
                __builder2.AddContent(7, TimespanValue.TotalSeconds);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
