/*
 * Base for the main pages: it derives from PageBase, gets an IServiceMenuContext by injection, and
 * its OnFirstRender does nothing but call the base implementation.
 */
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Main.Base;

public class BaseMainPage : Pages.Base.PageBase
{
    [Inject] public IServiceMenuContext ServiceMenuContext { get; set; }

    protected override void OnFirstRender()
    {
        base.OnFirstRender();
    }
}
