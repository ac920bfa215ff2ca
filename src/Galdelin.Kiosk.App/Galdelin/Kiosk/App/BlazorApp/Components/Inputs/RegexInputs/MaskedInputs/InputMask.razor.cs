/*
 * Wraps a read-only text input whose masking is done entirely by a page script exposed as
 * blazorInputMask. After the first render, and only when Mask is not blank, the component turns
 * its parameters into a JSON config plus an optional JSON block definition. It passes both, with
 * the captured element, to blazorInputMask.init. Later parameter sets push Value into the script
 * through setTypedValue, and GetRawValueAsync reads the script's raw value back. Every script call
 * targets _inputRef, so the element must have been rendered and captured first.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class InputMask : ComponentBase
    {
        /// <summary>
        /// Captured during rendering and left at its default until the first render;
        /// OnParametersSetAsync relies on that default as its guard.
        /// </summary>
        private ElementReference _inputRef;
        private string? _lastValue;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "class", "masked-input");
            __builder.AddAttribute(2, "placeholder", Placeholder);
            __builder.AddAttribute(3, "readonly");
            // Value is written as the element's value, and the input event binder writes the
            // element's string back into Value.
            __builder.AddAttribute(4, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Value, null));
            __builder.AddAttribute(5, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => Value = __value, Value));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddElementReferenceCapture(6, __value => _inputRef = __value);
            __builder.CloseElement();
        }

        [Parameter] public string? Value { get; set; }
        [Parameter] public EventCallback<string?> ValueChanged { get; set; }
        [Parameter] public string? Mask { get; set; }
        [Parameter] public bool IsRegex { get; set; }
        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public bool Lazy { get; set; }
        [Parameter] public bool Overwrite { get; set; }
        [Parameter] public bool Autofix { get; set; }
        [Parameter] public decimal? Min { get; set; }
        [Parameter] public decimal? Max { get; set; }
        [Parameter] public int? Scale { get; set; }
        [Parameter] public string? ThousandsSeparator { get; set; }
        [Parameter] public string? Radix { get; set; }
        [Parameter] public string[]? MapToRadix { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = default!;

        [Parameter] public string PlaceholderChar { get; set; } = "•";
        [Parameter] public string? MaskChar { get; set; } = "•";
        [Parameter] public string? MaskCharPattern { get; set; } = "[0-9]";

        protected override async Task OnAfterRenderAsync(bool firstRender) {
            // Initialisation happens once, and only with a non-blank Mask; a blank Mask leaves the
            // element as plain read-only text.
            if (firstRender && !string.IsNullOrWhiteSpace(Mask))
            {
                var config = new Dictionary<string, object?>
                {
                    ["mask"] = Mask,
                    ["isRegex"] = IsRegex,
                    ["placeholderChar"] = PlaceholderChar,
                    ["lazy"] = Lazy,
                    ["overwrite"] = Overwrite,
                    ["autofix"] = Autofix
                };

                // Optional numeric and separator settings are added only when given, so the script
                // sees them absent rather than as nulls.
                if (Min != null) config["min"] = Min.Value;
                if (Max != null) config["max"] = Max.Value;
                if (Scale != null) config["scale"] = Scale.Value;
                if (!string.IsNullOrEmpty(ThousandsSeparator)) config["thousandsSeparator"] = ThousandsSeparator;
                if (!string.IsNullOrEmpty(Radix)) config["radix"] = Radix;
                if (MapToRadix is { Length: > 0 }) config["mapToRadix"] = MapToRadix;

                var configJson = System.Text.Json.JsonSerializer.Serialize(config);

                string? blocksJson = null;
                // With the default parameters this becomes a one-entry map from the bullet
                // character to {"mask":"[0-9]"}; if MaskChar or MaskCharPattern is empty, null is
                // sent instead.
                if (!string.IsNullOrEmpty(MaskChar) && !string.IsNullOrEmpty(MaskCharPattern))
                {
                    var blocks = new Dictionary<string, object?>
                    {
                        [MaskChar] = new { mask = MaskCharPattern }
                    };
                    blocksJson = System.Text.Json.JsonSerializer.Serialize(blocks);
                }

                await JS.InvokeVoidAsync("blazorInputMask.init", _inputRef, configJson, blocksJson);
            }

            var raw = await GetRawValueAsync();
        }

        protected override async Task OnParametersSetAsync() {
            // A default ElementReference has a null Context, so this call is skipped until the
            // first render has captured the element. Parameter sets that run before the first
            // render therefore never reach the script.
            if (_inputRef.Context is not null && !string.IsNullOrEmpty(Mask))
            {
                await JS.InvokeVoidAsync("blazorInputMask.setTypedValue", _inputRef, Value ?? "");
            }
        }
        
        /// <summary>
        /// Returns whatever blazorInputMask.getRawValue reports for this element; the reference is
        /// only valid once the component has rendered.
        /// </summary>
        public async Task<string> GetRawValueAsync()
        {
            return await JS.InvokeAsync<string>("blazorInputMask.getRawValue", _inputRef);
        }
    }
}
