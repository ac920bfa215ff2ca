/*
 * Renders a complete HTML document for pages shown outside the kiosk shell. The head holds the
 * stylesheets and a HeadOutlet, and the body mounts Routes with interactive server rendering,
 * followed by the client scripts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.AppLayout.Layouts;

public class DefaultHostLayout : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {

        #pragma warning disable 1591

        __builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
            __builder.OpenElement(1, "html");
            __builder.AddAttribute(2, "lang", "en");
            __builder.AddAttribute(3, "class", "margin-0");
            __builder.OpenElement(4, "head");
            // The base href makes relative URLs such as favicon.png resolve under /blazor/.
            __builder.AddMarkupContent(5, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no, shrink-to-fit=no\">\n    <base href=\"/blazor/\">\n    <link rel=\"stylesheet\" href=\"/blazor/bootstrap/bootstrap.min.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/app.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/Galdelin.Kiosk.App.styles.css\" asp-append-version=\"true\">\n    <link rel=\"icon\" type=\"image/png\" href=\"favicon.png\">\n    ");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.HeadOutlet>(6);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\n\n");
            __builder.OpenElement(8, "body");
            // Runs inline before the scripts at the end of the body, so those scripts can already
            // read the flag.
            __builder.AddMarkupContent(9, "<script>window.__isStandaloneWindow = true;</script>\n    ");
            __builder.OpenComponent<Routes>(10);
            // Passing false turns prerendering off, so Routes renders only once the interactive
            // circuit is connected, which is when JS interop becomes available.
            Microsoft.AspNetCore.Components.IComponentRenderMode __arg0 = new InteractiveServerRenderMode(false);
            __builder.AddComponentRenderMode(__arg0);
            __builder.CloseComponent();
            // With autostart="false" the Blazor script does not connect on its own, so a script
            // loaded after it must call Blazor.start.
            __builder.AddMarkupContent(11, "\n    <script src=\"/blazor/_framework/blazor.server.js\" autostart=\"false\"></script>\n    <script src=\"/blazor/js/boot.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/helpers/zoom-handler.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/helpers/unload-handler.js\"></script>\n    <script src=\"/blazor/js/helpers/videoHelper.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/helpers/ad-player.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/helpers/health-services.js\"></script>");
            __builder.CloseElement();
            __builder.CloseElement();

        #pragma warning restore 1591

    }
}
