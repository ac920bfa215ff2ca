/*
 * Builds the kiosk's whole HTML page in code rather than in markup. The head holds a fixed
 * viewport, a base href of /blazor/, the stylesheets and a HeadOutlet. The body hosts BodyWrapper
 * as an interactive server component, followed by the client scripts. Every element opened is
 * closed in reverse order, with html closed last. Sequence numbers run from 0 to 9 as literal
 * constants, which is what render tree diffing expects.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Body;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.AppLayout.Layouts
{
    public class KioskHostLayout : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay fixed literals that rise through the method; computing
            // them or reusing one breaks the diff between renders.
            builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "en");

            builder.OpenElement(3, "head");
            // The viewport fixes the scale at 1 and turns off user zoom. The base href makes
            // relative URLs resolve under /blazor/, so favicon.png loads from /blazor/favicon.png.
            // Stylesheets apply in the listed order, so later files such as themes.css win over
            // earlier rules of equal specificity.
            builder.AddMarkupContent(4, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no, shrink-to-fit=no\">\n    <base href=\"/blazor/\">\n    <link rel=\"stylesheet\" href=\"/blazor/bootstrap/bootstrap.min.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/fonts/pt-sans.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/fonts/open-sans.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/fonts/segoe-print.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/fonts/wix-madefor-display.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/base/variables.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/base/font-variables.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/components/buttons.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/components/inputs.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/components/images.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/components/typography.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/layouts/layouts.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/popups/popup.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/themes/default.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/themes/default_light.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/app.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/Galdelin.Kiosk.App.styles.css\" asp-append-version=\"true\">\n    <link rel=\"stylesheet\" href=\"/blazor/css/themes/themes.css\" asp-append-version=\"true\">\n    <link rel=\"icon\" type=\"image/png\" href=\"favicon.png\">\n    ");
            // HeadOutlet sits inside head so that pages can add a title and head content at
            // runtime.
            builder.OpenComponent<HeadOutlet>(5);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(6, "\n\n");

            builder.OpenElement(7, "body");
            // BodyWrapper gets interactive server mode with prerendering off. None of it is in the
            // first response; it appears only once the SignalR circuit is up.
            builder.OpenComponent<BodyWrapper>(8);
            IComponentRenderMode renderMode = new InteractiveServerRenderMode(prerender: false);
            builder.AddComponentRenderMode(renderMode);
            builder.CloseComponent();
            // autostart=false keeps blazor.server.js from connecting on load, so a later script
            // must call Blazor.start. Until then the body wrapper stays empty.
            builder.AddMarkupContent(9, "\n    <script src=\"/blazor/_framework/blazor.server.js\" autostart=\"false\"></script>\n    <script src=\"/blazor/js/boot.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/helpers/zoom-handler.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/routerInterop.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/clock.js\" asp-append-version=\"true\"></script>\n    <script src=\"/blazor/js/input/imask.js\"></script>\n    <script src=\"/blazor/js/input/inputmask-wrapper.js\"></script>\n    <script src=\"/blazor/js/inputs.js\"></script>\n    <script src=\"/blazor/js/helpers/userActivity.js\"></script>\n    <script src=\"/blazor/js/helpers/unload-handler.js\"></script>\n    <script src=\"/blazor/js/helpers/helpers.js\"></script>\n    <script src=\"/blazor/js/helpers/health-services.js\"></script>");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
