/*
 * Renders a text key whose shown and reported character depends on the shift and alternate states.
 * Each state comes from the key's own parameter or, when that is unset, from the cascaded
 * KeyboardKeysParams. The base class decides whether mousedown or click triggers a press.
 * OnClickAsync then reports DisplayValue, not the raw Value, to the key's own OnPress or, failing
 * that, to the keyboard-wide callback.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives
{
    public class TextKeyboardButton : KeybordButtonBase
    {
        [Parameter]
        public string ShiftedValue { get; set; }

        [Parameter]
        public bool? IsShifted { get; set; }

        [Parameter]
        public bool? IsAlternate { get; set; }

        [Parameter]
        public string AlternateValue { get; set; }

        [Parameter]
        public KeyData KeyData { get; set; }

        [CascadingParameter]
        public KeyboardKeysParams Params { get; set; }

        /// <summary>
        /// An explicit IsShifted parameter, even false, overrides the cascaded state; with neither
        /// set the key counts as unshifted.
        /// </summary>
        protected bool IsShiftedValue => IsShifted ?? Params?.IsShifted ?? false;

        protected bool IsAlternateValue => IsAlternate ?? Params?.IsAlternate ?? false;

        public string DisplayValue
        {
            get
            {
                // In alternate mode the alternate text wins. For example, with AlternateValue
                // unset and KeyData.AlternateValue "@", the key shows and reports "@".
                if (IsAlternateValue)
                {
                    var alternateValue = AlternateValue ?? KeyData?.AlternateValue;
                    if (!string.IsNullOrEmpty(alternateValue))
                        return alternateValue;
                    // With no alternate text, the key falls back to the same shifted or plain
                    // choice it would make outside alternate mode, ending with an empty string
                    // rather than null.
                    return IsShiftedValue ? (ShiftedValue ?? KeyData?.ShiftedValue ?? Value ?? KeyData?.Value ?? string.Empty) : Value ?? KeyData?.Value ?? string.Empty;
                }
                // In shifted mode, a non-empty ShiftedValue parameter is used first and
                // KeyData.ShiftedValue comes next, and the plain value is the last resort.
                if (IsShiftedValue)
                {
                    if (!string.IsNullOrEmpty(ShiftedValue))
                        return ShiftedValue;
                    if (!string.IsNullOrEmpty(KeyData?.ShiftedValue))
                        return KeyData.ShiftedValue;
                    return Value ?? KeyData?.Value ?? string.Empty;
                }
                return Value ?? KeyData?.Value ?? string.Empty;
            }
        }


        protected override async Task OnClickAsync()
        {
            try
            {
                // The key's own OnPress takes priority, and the cascaded keyboard callback is used
                // only when the key has none, so a press is never reported twice.
                if (OnPress.HasDelegate)
                    await OnPress.InvokeAsync(new KeyPressEventArgs(DisplayValue, KeyAction));
                else if (Params?.OnPress.HasDelegate == true)
                    await Params.OnPress.InvokeAsync(new KeyPressEventArgs(DisplayValue, KeyAction));
            }
            catch (Exception ex)
            {
                // A handler failure is logged and not rethrown, so one failing key press does not
                // escape into the component's event handling.
                Logger.Error(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", "text-key text-key-dark " + CssClass);
            __builder.AddAttribute(2, "disabled", Disabled);
            // Both events are wired, but the base class acts on only the one chosen in the
            // keyboard click setting, so a tap triggers a single press.
            __builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseDownAsync));
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickedAsync));
            __builder.AddAttribute(5, "b-8463xfs2jl");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "b-8463xfs2jl");
            // Custom ChildContent replaces the computed character, but presses still report
            // DisplayValue.
            if (ChildContent != null)
            {
                __builder.AddContent(8, ChildContent);
            }
            else
            {
                __builder.AddContent(9, DisplayValue);
            }
            // The nested sub-description div shows Text followed by TextFragment under the main
            // label.
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "sub-description");
            __builder.AddAttribute(12, "b-8463xfs2jl");
            __builder.AddContent(13, Text);
            __builder.AddMarkupContent(14, "\n            ");
            __builder.AddContent(15, TextFragment);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
