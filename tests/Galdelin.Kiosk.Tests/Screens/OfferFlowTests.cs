using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// The offer a service page's "ОФЕРТА" opens: the terms of use the back office gives the kiosk,
/// paged in the popup by its back and next buttons.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class OfferFlowTests
{
    private const string ScrollTop = "document.querySelector('.popup-container .scroll-snap').scrollTop";

    [Fact]
    public Task Terms_given_as_plain_text_page_in_the_offer_as_one_text() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
        // Terms that are no XAML, sixty lines; the start has read the terms already, so the
        // provider forgets them and reads these.
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            context.KioskProperties.Add(new KioskProperty
            {
                Key = "TermsOfUseXaml", Value = string.Join("\n", Enumerable.Range(1, 60).Select(i => $"Пункт {i}. Умови договору.")),
            });
            await context.SaveChangesAsync();
        }
        await kiosk.App.Services.GetRequiredService<IUserAgreementProvider>().UnloadAsync();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await CatalogueAndCashFlowTests.ToSearchedServicePageAsync(browser);
        await browser.TapButtonAsync("ОФЕРТА");
        await browser.WaitForTextAsync("Пункт 1. Умови договору.");

        // The next button pages the text on, the back button back; the customer closes it.
        await browser.TapButtonAsync("ВПЕРЕД", last: true);
        await browser.WaitForAsync($"{ScrollTop} > 0", "the text's next page");
        await browser.TapButtonAsync("НАЗАД", last: true);
        await browser.WaitForAsync($"{ScrollTop} === 0", "the text's first page");
        await browser.TapButtonAsync("ЗРОЗУМІЛО");
        await browser.WaitForAsync("!document.querySelector('.popup-container')", "the offer closed");
    });
}
