/*
 * The root component of the /blazor app (MapRazorComponents<App>): the host layout wrapper, which
 * picks the kiosk's page or the plain one for the current address.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.AppLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AppHostLayoutWrapper>(0);
        builder.CloseComponent();
    }
}
