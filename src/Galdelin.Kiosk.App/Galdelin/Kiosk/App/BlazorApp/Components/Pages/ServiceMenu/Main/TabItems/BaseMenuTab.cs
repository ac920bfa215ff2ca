/*
 * Base for tab content components, which reports IsPage as false.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;

public class BaseMenuTab : ServiceMenuBase
{
    public override bool IsPage => false;
}
