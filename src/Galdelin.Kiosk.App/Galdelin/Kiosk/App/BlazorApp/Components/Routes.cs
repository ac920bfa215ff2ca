/*
 * Routes an address to the app's page with that [Route]; a page without a layout of its own is
 * shown in BaseLayout.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using RouteData = Microsoft.AspNetCore.Components.RouteData;

namespace Galdelin.Kiosk.App.BlazorApp.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
        builder.AddComponentParameter(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddComponentParameter(4, nameof(RouteView.RouteData), routeData);
            found.AddComponentParameter(5, nameof(RouteView.DefaultLayout), typeof(BaseLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
