/*
 * Provides a general page frame: a sidebar with NavMenu, a top row with a link, the routed body
 * inside an article, and a hidden error panel. It derives directly from LayoutComponentBase rather
 * than BaseLayoutComponent, so pages under it receive no ComponentParams cascade and find no
 * header or footer section outlets.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;

public class MainLayout: Microsoft.AspNetCore.Components.LayoutComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "page");
        __builder.AddAttribute(2, "b-fli7y1ynek");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "sidebar");
        __builder.AddAttribute(5, "b-fli7y1ynek");
        // NavMenu is rendered once here in the sidebar, beside every page that uses this layout.
        __builder.OpenComponent<NavMenu>(6);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n\n    ");

        __builder.OpenElement(8, "main");
        __builder.AddAttribute(9, "b-fli7y1ynek");
        __builder.AddMarkupContent(10, "<div class=\"top-row px-4\" b-fli7y1ynek><a href=\"https://learn.microsoft.com/aspnet/core/\" target=\"_blank\" b-fli7y1ynek>About</a></div>\n\n        ");
        __builder.OpenElement(11, "article");
        __builder.AddAttribute(12, "class", "content px-4");
        __builder.AddAttribute(13, "b-fli7y1ynek");
        // Body is the routed page, placed inside the article below the top row.
        __builder.AddContent(14, Body);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\n\n");
        // The element id blazor-error-ui is what Blazor's client script looks for to show this
        // panel after an unhandled error, so the id must stay as written.
        __builder.AddMarkupContent(16, "<div id=\"blazor-error-ui\" b-fli7y1ynek>\n    An unhandled error has occurred.\n    <a href class=\"reload\" b-fli7y1ynek>Reload</a>\n    <a class=\"dismiss\" b-fli7y1ynek>🗙</a></div>");
    }
}
