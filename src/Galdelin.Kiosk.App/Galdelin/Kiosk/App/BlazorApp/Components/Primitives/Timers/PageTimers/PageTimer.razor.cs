/*
 * Shows the countdown of BaseTimer as a plain number of remaining seconds, followed by a
 * translated unit label, on a fixed page-timer background. It adds no click handling or parameters
 * of its own.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.Base;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers
{
    public class PageTimer : BaseTimer
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "page-timer-background page-timer-layout");
            __builder.AddAttribute(2, "b-3stm2102jv");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "page-timer-text");
            __builder.AddAttribute(5, "b-3stm2102jv");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "b-3stm2102jv");
            // Value is the raw integer count, so 120 seconds shows as 120 rather than as minutes
            // and seconds. Because BaseTimer calls StateHasChanged after each tick, this number
            // drops by one every second once the timer runs.
            __builder.AddContent(8, Value);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n        ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "page-timer-text-normal");
            __builder.AddAttribute(12, "b-3stm2102jv");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(13);
            __builder.AddComponentParameter(14, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2617));
            __builder.AddComponentParameter(15, "DefaultValue", "сек");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
