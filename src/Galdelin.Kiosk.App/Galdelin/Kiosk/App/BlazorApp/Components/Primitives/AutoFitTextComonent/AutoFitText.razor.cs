/*
 * Shows child content in a box of a given width and height. After every render, it passes the box
 * and the text span to the page script autoFitText, together with the font-size bounds and line
 * height, so the script can size the text to the box. The inline line-height uses the same
 * LineHeight value the script receives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.AutoFitTextComonent
{
    public class AutoFitText : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "auto-fit-container");
            // Width and Height go into the style unchanged, so they need their CSS units, as in
            // the default "100%".
            __builder.AddAttribute(2, "style", "width:" + Width + "; height:" + Height + ";");
            __builder.AddAttribute(3, "b-2s80k84w38");
            __builder.AddElementReferenceCapture(4, __value => this._container = __value);
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "auto-fit-text");
            // Invariant culture keeps the decimal point, so 1.1 is written as "1.1" even where the
            // UI culture uses a comma, which CSS would not accept.
            __builder.AddAttribute(7, "style", "line-height:" + LineHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(8, "b-2s80k84w38");
            __builder.AddElementReferenceCapture(9, __value => this._text = __value);
            __builder.AddContent(10, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public int MinFontSize { get; set; } = 1;

        [Parameter]
        public int MaxFontSize { get; set; } = 18;

        [Parameter]
        public double LineHeight { get; set; } = 1.1;

        [Parameter]
        public string Width { get; set; } = "100%";

        [Parameter]
        public string Height { get; set; } = "100%";

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// This runs on every render, not only the first, so the text is fitted again whenever
        /// content or parameters change.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("autoFitText", new object[]
            {
                    _container,
                    _text,
                    MinFontSize,
                    MaxFontSize,
                    LineHeight
            });
        }

        private ElementReference _container;
        private ElementReference _text;
    }
}
