/*
 * Cash desk start screen that shows the home card in the services layout, with the are-you-here
 * prompt off and activity tracking kept after stop.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Main.Base;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CashDesk.UIStart;

[Layout(typeof(ServicesLayout)), Route("/CashDesk/UIStart")]
public partial class CashDeskUIStartPage : BaseMainPage
{
    [Inject]
    public IPageThemeService PageThemeService { get; set; } = null!;

    public override bool UseAreYouHere => false;
    public override bool UseActivityTrackerAfterStop => true;

    protected override async Task OnInitializedAsync()
    {
        // Background class is cleared before base initialization runs.
        await PageThemeService.ClearBackgroundClass();
        await base.OnInitializedAsync();
    }
}
