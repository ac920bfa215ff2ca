/*
 * Picks the host layout for the current address: DefaultHostLayout for pages listed in
 * Pages.DefaultAppLayoutPages and KioskHostLayout for all others.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;

using Galdelin.Kiosk.Controls.Consts;

namespace Galdelin.Kiosk.App.BlazorApp.Components.AppLayout;

public static class PageLayoutTypes
{
    public static bool IsDefaultLayoutPage(this string url)
    {
        try
        {
           // A plain substring match against the whole URI, query included; any exception yields
           // false and so selects the kiosk layout.
           return Galdelin.Kiosk.Controls.Consts.Pages.DefaultAppLayoutPages.Any(x => url.Contains(x));
        }
        catch
        { }
        return false;
    }
}

public class AppHostLayoutWrapper : ComponentBase
{
    [Inject]
    private NavigationManager Nav { get; set;}
    
    private bool IsDefaultLayoutPage => PageLayoutTypes.IsDefaultLayoutPage(Nav.Uri);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The different sequence numbers make the renderer treat a switch between layouts as
        // replacing the component.
        if (IsDefaultLayoutPage)
        {
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.AppLayout.Layouts.DefaultHostLayout>(0);
            __builder.CloseComponent();
            return;
        }
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.AppLayout.Layouts.KioskHostLayout>(1);
        __builder.CloseComponent();
    }
}
