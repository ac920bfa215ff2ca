using System.Globalization;
using System.Net.Http.Json;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// A service page's date input, as the server asks for it: the account check answers that the
/// payer's date of birth is needed, the kiosk opens its date page, and the date entered goes to the
/// server with the next check.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class DateInputFlowTests
{
    private const string Typed = "[...document.querySelectorAll('.mig-root .mi-ch-typed')].map(e => e.innerText).join('')";
    private const string NextDisabled = "[...document.querySelectorAll('button')].find(b => b.innerText.includes('ДАЛІ')).disabled";

    /// <summary>Taps the digits one at a time, each once the one before is shown.</summary>
    private static async Task TypeDateAsync(Browser browser, string shown, string digits)
    {
        foreach (char digit in digits)
        {
            await browser.TapAsync(digit.ToString());
            shown += digit;
            await browser.WaitForAsync($"{Typed} === '{shown}'", $"the date's digits {shown}", 10);
        }
    }

    [Fact]
    public Task Server_asks_for_the_date_of_birth_the_page_refuses_a_future_date_and_sends_a_past_one() => Task.Run(async () =>
    {
        // The kiosk's locale, Ukrainian.
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("uk-UA");
        try
        {
            await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
            // The account of the number with its date of birth, which the server tries first; the
            // number alone: the date is needed.
            const string number = "+38 (050) 765 43 21";
            foreach (object account in new object[]
                     {
                         new { ServiceID = 27, Props = new Dictionary<string, string> { ["tel_number"] = number, ["date_of_birth"] = "25.05.1990" } },
                         new { ServiceID = 27, Props = new Dictionary<string, string> { ["tel_number"] = number },
                               Vars = new Dictionary<string, string> { ["date_of_birth_enter_required"] = "1" } },
                     })
                (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts", account)).EnsureSuccessStatusCode();

            await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
            await CatalogueAndCashFlowTests.ToSearchedServicePageAsync(browser);
            await browser.TypeAsync("0507654321");
            await browser.WaitForTextAsync(number);
            await browser.TapUntilShownAsync("ДАЛІ", "ВВЕДІТЬ ДАТУ НАРОДЖЕННЯ");

            // A date in the future: the input shows the error and Next stays off.
            await TypeDateAsync(browser, "", "2512" + (DateTime.Today.Year + 1));
            await browser.WaitForAsync("!!document.querySelector('.mig-root .error-input')", "the date marked wrong", 10);
            Assert.True((bool)await browser.EvalAsync(NextDisabled));

            // All erased and a past date typed: Next takes it to the server, which knows the payer.
            await browser.TapAsync("Стерти все");
            await browser.WaitForAsync($"{Typed} === ''", "the date erased", 10);
            await TypeDateAsync(browser, "", "25051990");
            await browser.WaitForAsync($"!document.querySelector('.mig-root .error-input') && !{NextDisabled}", "the date accepted", 10);
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForTextAsync("Введіть ваше П.І.Б.");
            var sent = (await kiosk.Server.ReceivedAsync("Payment/Validate")).Select(b => (string)b["Props"]["date_of_birth"]);
            Assert.Equal([null, "25.05.1990"], sent);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    });

    [Fact]
    public Task Under_a_month_first_locale_the_page_still_reads_the_date_as_day_month_year() => Task.Run(async () =>
    {
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts", new
            {
                ServiceID = 27, Props = new Dictionary<string, string> { ["tel_number"] = "+38 (050) 765 43 21" },
                Vars = new Dictionary<string, string> { ["date_of_birth_enter_required"] = "1" },
            })).EnsureSuccessStatusCode();

            await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
            await CatalogueAndCashFlowTests.ToSearchedServicePageAsync(browser);
            await browser.TypeAsync("0507654321");
            await browser.WaitForTextAsync("+38 (050) 765 43 21");
            await browser.TapUntilShownAsync("ДАЛІ", "ВВЕДІТЬ ДАТУ НАРОДЖЕННЯ");

            // The 25th of May, typed day first as the segments ask.
            await TypeDateAsync(browser, "", "25051990");
            await browser.WaitForAsync($"!document.querySelector('.mig-root .error-input') && !{NextDisabled}", "the date accepted", 10);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    });
}
