/*
 * Renders a page footer that pushes itself to the bottom of a flex column with mt-auto. It lays
 * out caller-supplied buttons in one row spread between both ends, adding the caller's CssClass to
 * that row's base classes.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Footers;

public partial class ServiceFooter : ComponentBase
{
    [Parameter] public RenderFragment ButtonsContent { get; set; }
    [Parameter] public string CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "d-flex mt-auto page-buttons flex-column");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", CssHelper.Combine("d-flex justify-content-between", new[] { CssClass }));
        builder.AddContent(4, ButtonsContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
