/*
 * Shows tall content through a fixed-height window with its own scrollbar hidden, and lets a
 * parent page through it one window height at a time by calling ScrollNext and ScrollPrev. After
 * the first render it asks the page script getScrollHeight for the content height and derives the
 * page count from it. Each page move calls scrollToPage with a pixel offset. Once the count is
 * known, and after every move, both callbacks report whether backward and forward paging are
 * possible.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ScrollablePagesComponent
{
    public class ScrollablePages : BaseComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "scroll-snap");
            __builder.AddAttribute(2, "style", "height:" + HeightPx + "; overflow-y:hidden;");
            __builder.AddAttribute(3, "b-6f87cms3u8");
            __builder.AddElementReferenceCapture(4, __value => this.scrollContainer = __value);
            __builder.AddContent(5, ChildContent);
            __builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string HeightPx { get; set; } = "400px";

        /// <summary>
        /// HeightPx must be a whole pixel count with a px suffix, as in "400px" giving 400. Any
        /// other unit leaves text that int.Parse rejects with an exception.
        /// </summary>
        private int pageHeight => int.Parse(HeightPx.Replace("px", ""));

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                int scrollHeight = await JS.InvokeAsync<int>("getScrollHeight", new object[] { scrollContainer });
                // Rounds up so that a partial last page still counts. For example, 1000 px of
                // content in a 400 px window gives ceil(2.5) = 3 pages, at offsets 0, 400 and 800.
                // The height is measured only here, on the first render.
                totalPages = (int)Math.Ceiling((double)scrollHeight / pageHeight);
                await NotifyStateChanged();
            }
        }

        public bool CanScrollPrev => currentPage > 0;
        /// <summary>
        /// Until the page count is known, totalPages is 0, so this stays false. A single page also
        /// gives false.
        /// </summary>
        public bool CanScrollNext => currentPage < totalPages - 1;

        [Parameter]
        public EventCallback<bool> OnCanScrollPrevChanged { get; set; }

        [Parameter]
        public EventCallback<bool> OnCanScrollNextChanged { get; set; }

        public async Task ScrollNext()
        {
            if (CanScrollNext)
            {
                currentPage++;
                await JS.InvokeVoidAsync("scrollToPage", new object[]
                {
                    scrollContainer,
                    currentPage * pageHeight
                });
                await NotifyStateChanged();
            }
        }

        public async Task ScrollPrev()
        {
            if (CanScrollPrev)
            {
                currentPage--;
                await JS.InvokeVoidAsync("scrollToPage", new object[]
                {
                    scrollContainer,
                    currentPage * pageHeight
                });
                await NotifyStateChanged();
            }
        }

        private async Task NotifyStateChanged()
        {
            if (OnCanScrollPrevChanged.HasDelegate)
                await OnCanScrollPrevChanged.InvokeAsync(CanScrollPrev);

            if (OnCanScrollNextChanged.HasDelegate)
                await OnCanScrollNextChanged.InvokeAsync(CanScrollNext);
        }

        private ElementReference scrollContainer;
        private int currentPage = 0;
        private int totalPages = 0;
    }
}
