/*
 * Provides a stepper for choosing a whole-number count: a value shown between a minus button and a
 * plus button. The base class holds the count and its bounds, clamps each step into Min..Max, and
 * reports and re-renders only when the value actually changes. The derived class lays out the
 * buttons and wires them to the step methods. Each button is disabled at its bound or when the
 * whole control is disabled.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.CountInputs
{
    public class CountInput : CountInputBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("count-input", CssHelper.IfTrue(Disabled, "disabled", null)));
            builder.AddAttribute(2, "b-oenlw5rzaa");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "count-input-button");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecrementAsync));
            // The button is disabled once Count reaches Min or the control is disabled.
            // DecrementAsync also clamps on its own.
            builder.AddAttribute(6, "disabled", !CanDecrement);
            builder.AddAttribute(7, "b-oenlw5rzaa");
            builder.AddContent(8, "-");
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n    ");

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "count-input-value");
            builder.AddAttribute(12, "b-oenlw5rzaa");
            builder.AddContent(13, DisplayValue);
            builder.CloseElement();

            builder.AddMarkupContent(14, "\n    ");

            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "count-input-button");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementAsync));
            builder.AddAttribute(18, "disabled", !CanIncrement);
            builder.AddAttribute(19, "b-oenlw5rzaa");
            builder.AddContent(20, "+");
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// Базовый класс для компонента выбора количества чего-либо (например, билетов, товаров и т.д.)
    /// </summary>
    public class CountInputBase : Base.BaseComponent
    {
        [Parameter]
        public int Count { get; set; } = 0; // Текущее значение

        [Parameter]
        public EventCallback<int> CountChanged { get; set; } // Callback для обновления значения

        [Parameter]
        public int Max { get; set; } = 100; // Максимальное значение

        [Parameter]
        public int Min { get; set; } = 0; // Минимальное значение

        [Parameter]
        public int Step { get; set; } = 1; // Шаг изменения

        [Parameter]
        public string DisplayFormat { get; set; } // Формат отображения (например, "{0} шт.")

        [Parameter]
        public bool Disabled { get; set; } = false; // Отключенное состояние

        protected string DisplayValue
        {
            get
            {
                if (!string.IsNullOrEmpty(DisplayFormat))
                    return string.Format(DisplayFormat, Count);
                return Count.ToString();
            }
        }

        /// <summary>
        /// The bounds are compared with Count, not with Count plus Step. A button therefore stays
        /// enabled when fewer than Step units remain, and the step methods clamp the result.
        /// </summary>
        protected bool CanIncrement => !Disabled && Count < Max;
        protected bool CanDecrement => !Disabled && Count > Min;

        /// <summary>
        /// Adds Step and clamps at Max: with Count 98, Step 5 and Max 100, the sum 103 becomes 100.
        /// The Disabled check repeats the button's guard for callers that invoke this method
        /// directly.
        /// </summary>
        public async Task IncrementAsync()
        {
            if (Disabled) return;

            int newValue = Count + Step;
            if (newValue > Max)
                newValue = Max;

            await SetCount(newValue);
        }

        /// <summary>
        /// Works like IncrementAsync in the other direction: Count 2, Step 5 and Min 0 give -3,
        /// which is clamped to 0.
        /// </summary>
        public async Task DecrementAsync()
        {
            if (Disabled) return;

            int newValue = Count - Step;
            if (newValue < Min)
                newValue = Min;

            await SetCount(newValue);
        }

        /// <summary>
        /// A value equal to Count is ignored, so repeated taps at a bound raise no callback and no
        /// re-render. The new value is stored locally before the parent is notified, and then the
        /// component redraws. This method does not clamp, so direct callers must keep the value
        /// within Min..Max themselves.
        /// </summary>
        public async Task SetCount(int newValue)
        {
            if (newValue != Count)
            {
                Count = newValue;
                await CountChanged.SafeInvokeAsync(Count);
                StateHasChangedSafe();
            }
        }
    }
}
