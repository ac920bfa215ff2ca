/*
 * Shows a running countdown from BaseTimer as minutes and seconds next to a clock icon. The icon
 * is green while more than ten seconds remain and turns red from ten seconds down.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.Base;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers
{
    public class TimerControl : BaseTimer
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("stack-panel-horizontal timer-control-layout", CssClass));
            __builder.AddAttribute(2, "b-8qsprgcdsh");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "timer-text");
            __builder.AddAttribute(5, "b-8qsprgcdsh");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "b-8qsprgcdsh");
            // The format has minutes and seconds only. For example, 75 seconds shows as 01:15, and
            // the hour part of values of an hour or more is not displayed.
            __builder.AddContent(8, TimespanValue.ToString("mm\\:ss"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n    ");
            __builder.OpenElement(10, "div");
            // TimeIsEnding is Value <= 10, so the icon class switches at exactly ten remaining
            // seconds and stays red through zero.
            __builder.AddAttribute(11, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("time-icon", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.IfTrue(TimeIsEnding, "time-small-red-image", "time-small-green-image")));
            __builder.AddAttribute(12, "b-8qsprgcdsh");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
