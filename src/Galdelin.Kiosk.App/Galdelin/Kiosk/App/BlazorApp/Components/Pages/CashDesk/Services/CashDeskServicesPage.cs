/*
 * Cash desk services screen on a card reader page that shows the home card, with the are-you-here
 * prompt off and activity tracking kept after stop.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CashDesk.Services;

[Layout(typeof(ServicesLayout)), Route("/CashDesk/Services")]
public partial class CashDeskServicesPage : CardReaderPage
{
    [Inject]
    public IPageThemeService PageThemeService { get; set; } = null!;

    public override bool UseAreYouHere => false;
    public override bool UseActivityTrackerAfterStop => true;

    /// <summary>
    /// On timeout only the language goes back to default, and false is returned with no other
    /// action.
    /// </summary>
    public override Task<bool> OnTimeoutAsync()
    {
        LanguageContext.ChangeLanguageToDefault();

        return Task.FromResult(false);
    }

    protected override async Task OnInitializedAsync()
    {
        // Background class is cleared before base initialization runs.
        await PageThemeService.ClearBackgroundClass();
        await base.OnInitializedAsync();
    }
}
