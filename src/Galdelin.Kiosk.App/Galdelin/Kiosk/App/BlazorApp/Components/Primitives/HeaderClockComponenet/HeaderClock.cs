/*
 * Shows the date and time in the header. The first render prints the moment of initialization;
 * after that, the JavaScript function startHeaderClock receives the ids of both spans so it can
 * update them in the page. Disposal calls stopHeaderClock with the time span's id.
 */
using System.Threading.Tasks;

using Galdelin.Kiosk.App.BlazorApp.Components.Base;

using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.HeaderClockComponenet;

public class HeaderClock : BaseComponent
{
    private DateTime? Now;

    /// <summary>
    /// The Guid suffix keeps the span ids unique when more than one clock is on the page, since the
    /// script is given them by id.
    /// </summary>
    private string ElementId = $"jsHeaderClock-{Guid.NewGuid()}";

    protected override Task OnInitializedAsync()
    {
        Now = DateTime.Now;

        return base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Started only once, after the spans exist in the DOM.
        if (firstRender)
            await InvokeJSVoidSafeAsync("startHeaderClock", ElementId + "-date", ElementId + "-time");
    }

    public override async ValueTask DisposeAsync()
    {
        await InvokeJSVoidSafeAsync("stopHeaderClock", ElementId + "-time");
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "header-clock " + CssClass);
        __builder.AddAttribute(2, "b-02jipb1toe");

        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "header-date");
        __builder.AddAttribute(5, "id", ElementId + "-date");
        __builder.AddAttribute(6, "b-02jipb1toe");
        // Day, month and two-digit year separated by dots; nothing is printed while Now is null.
        __builder.AddContent(7, Now?.ToString("dd.MM.yy"));
        __builder.CloseElement();

        __builder.AddMarkupContent(8, "\n    ");

        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "header-time");
        __builder.AddAttribute(11, "id", ElementId + "-time");
        __builder.AddAttribute(12, "b-02jipb1toe");
        __builder.AddContent(13, Now?.ToString("HH:mm:ss"));
        __builder.CloseElement();

        __builder.CloseElement();
    }
}
