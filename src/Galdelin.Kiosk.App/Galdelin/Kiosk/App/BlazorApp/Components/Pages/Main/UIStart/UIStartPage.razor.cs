/*
 * Out-of-service start page showing an error message chosen from the payments receiver's error
 * flags, the hotline, an optional QR block, an ad banner, the kiosk address and a clock.
 * Initialization clears the page background class before base setup. Once loaded, the navigation
 * service starts listening and checks the page, and it stops listening on unload, tying listening
 * to the page's lifetime. A timeout resets the display context and the language instead of
 * navigating.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Main.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CallCenter;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.PR;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Main.UIStart;

[Layout(typeof(Layout.Main.ServicesLayout))]
[Route("/UIStart")]
public partial class UIStartPage : BaseMainPage
{
    public override bool UseAreYouHere => false;

    [Inject] public IPaymentsReceiverNavigationService NavigationService { get; set; }
    [Inject] public IKioskInfoProvider KioskInfoProvider { get; set; }
    [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; }
    [Inject] public IClientServicesContext ClientServicesContext { get; set; }
    [Inject] public IPageThemeService PageThemeService { get; set; }
    [Inject] public SkinDataProvider SkinDataProvider { get; set; }
    public override bool UseActivityTrackerAfterStop => true;
    public (int uid, string defaultValue) ErrorData
    {
        get
        {
            // If the CASETTE_FULL bit is set, even alongside other error flags, the cassette-full
            // uid is shown; any other error state falls back to the generic start uid. Both share
            // the same default text.
            int uid = PaymentsReceiver.ErrorType.HasFlag(PR_ERROR_TYPE.CASETTE_FULL) ? SkinDataProvider.CassetteFullUid : SkinDataProvider.UiStartUid;

            return (uid, "Вибачте, з технічних причин термінал не працює");
        }
    }

    protected bool HasAd { get; private set; }

    /// <summary>
    /// A null ad clears HasAd, which drops the "with-ad" class from the container.
    /// </summary>
    private void OnAdChanged(AdData ad) => HasAd = ad is not null;


    protected override async Task OnInitializedAsync()
    {
        // Cleared before base initialization so the start page renders without a leftover
        // background class.
        await PageThemeService.ClearBackgroundClass();
        await base.OnInitializedAsync();
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();
        NavigationService.StartListening();
        // Listening starts first, so changes that arrive after the immediate CheckPage are still
        // seen.
        NavigationService.CheckPage();
    }

    public override async Task<bool> OnTimeoutAsync()
    {
        // The display context is reset here because a timeout ends the session state on the start
        // page.
        ClientServicesContext.DisplayContext.Reset();

        LanguageContext.ChangeLanguageToDefault();

        return false;
    }

    public override void OnUnloaded()
    {
        // Listening stops before base unload, mirroring the order in OnLoaded.
        NavigationService.StopListening();

        base.OnUnloaded();
    }
}
