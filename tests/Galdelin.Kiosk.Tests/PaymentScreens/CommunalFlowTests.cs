/*
 * Tests drive a communal bill payment in a browser against the kiosk that CardFlowTests starts,
 * with a stub server that holds a bill for each account. StartAsync stores service 3 with online
 * validation and a seven-digit account mask, then runs every registered loader again so the kiosk
 * lists the new service. Before the payer types the account, the test posts the bill to
 * /stub/communal-bills, and the server hands that bill back when it validates the account. Each
 * test then waits on page paths and texts, inserts notes through the kiosk's validator, and reads
 * what the stub received for validation and delivery.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Screens;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// A communal (utility) payment driven in the browser from the program's start: the back office
/// knows one account's bill (an electricity bill with a meter, and a bill whose amount the payer
/// types), which the server gives the kiosk when it validates the account the payer enters.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CommunalFlowTests
{
    /// <summary>
    /// Shared by the stored service and the bills posted to the stub; the server matches a bill to
    /// the service only when the two ids are equal.
    /// </summary>
    private const int ServiceId = 3;

    /// <summary>The card kiosk with the communal service, whose account the server validates.</summary>
    private static async Task<FlowKiosk> StartAsync()
    {
        // From here on, any failure reaches the catch, which disposes the kiosk before rethrowing,
        // so a failed setup leaves no kiosk running.
        var kiosk = await CardFlowTests.StartAsync(nfc: false);
        try
        {
            await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                // Currency 1 and provider 1 come from the seeded database, while group 2 is new;
                // its name and the service's name are the texts the browser taps in the menu.
                var service = CardFlowTests.Service(ServiceId, "Communal bills", "Communal/CommunalAccountEnter", await context.Set<Currency>().FindAsync(1),
                    new ServiceGroup { Id = 2, Name = "Communal" }, await context.Set<Provider>().FindAsync(1));
                service.OnlineValidation = true;
                // The account is seven digits.
                service.ServiceParams = [new ServiceParam { Id = 301, SubItem = "AgreementID", Name = "CompleteMask", StringValue = @"^\d{7}$" }];
                context.Services.Add(service);
                await context.SaveChangesAsync();
            }
            // Runs after the save so that the service just stored is read in before any browser
            // opens the menu.
            foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
                await loader.LoadAsync();
            return kiosk;
        }
        catch
        {
            await kiosk.DisposeAsync();
            // The bare throw passes the original failure on to the test.
            throw;
        }
    }

    /// <summary>The back office's bill for account 1002003; the payer opens the communal service and enters that account.</summary>
    private static async Task<Browser> EnterAccountAsync(FlowKiosk kiosk, object bill)
    {
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/communal-bills", new { ServiceID = ServiceId, Account = "1002003", Bill = bill }))
            .EnsureSuccessStatusCode();
        // The caller owns the returned browser and disposes it.
        Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Communal");
        await browser.TapAsync("Communal bills");
        await browser.WaitForPageAsync("/Communal/CommunalAccountEnter");
        await browser.PressKeysAsync("1002003");
        // The caller waits for the page that follows, which depends on the bill: the item list or
        // the select-value page.
        await browser.TapButtonAsync("ДАЛІ");
        return browser;
    }

    [Fact]
    public Task Communal_bill_refuses_an_unknown_account_and_is_paid_with_a_meter_reading_and_an_amount() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/communal-bills", new
        {
            ServiceID = ServiceId, Account = "1002003",
            Bill = new
            {
                PayerInfos = new[] { new { Icon = "Person", Value = "Коваленко А.Б." } },
                CommunalUtilities = new object[]
                {
                    new
                    {
                        // The meter's PaySum of 100 is what this bill contributes once a reading
                        // is saved, and the second bill's PayAmountRequired makes the payer type
                        // its amount, so the total is 100 + 50 = 150.
                        ServiceName = "Електропостачання", PersonalAccountNumber = "1002003-01", Debt = 141.12, PayAmount = 141.12,
                        NeedEnterSum = true, SelectionAllowed = true, ServiceType = "Electricity",
                        Counters = new[] { new { Id = 1, CounterType = "Peak", Name = "1 Зона", PreviousIndicators = 11545, Tariff = 4.32, PaySum = 100 } },
                    },
                    new { ServiceName = "Вивіз сміття", PersonalAccountNumber = "1002003-02", Debt = 50, PayAmountRequired = true },
                },
            },
        })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Communal");
        await browser.TapAsync("Communal bills");
        await browser.WaitForPageAsync("/Communal/CommunalAccountEnter");
        // Seven digits, so the account passes the mask, but the stub holds no bill for it and the
        // server refuses it.
        await browser.PressKeysAsync("7654321");
        // The tap is repeated until the refusal text appears, rather than relying on a single tap
        // landing.
        await browser.TapUntilShownAsync("ДАЛІ", "Особовий рахунок не знайдено");
        // With last set, the last НАЗАД on screen is tapped, which closes the refusal and leaves
        // the account page open for a new entry.
        await browser.TapButtonAsync("НАЗАД", last: true);

        // Clears the refused account so that the known one is not appended to it.
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync("1002003");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Communal/CommunalItemsList");
        await browser.WaitForTextAsync("Вивіз сміття");

        // The meter's reading (above the previous one): the bill is paid by its tariff's sum.
        await browser.TapSelectorAsync("button.counter-icon-small-btn");
        await browser.WaitForPageAsync("/Communal/CounterEditPage");
        await browser.TapSelectorAsync(".value-block button.counter-input");
        // Typing before the input is marked active could lose the keys, so the test waits up to 10
        // for that mark.
        await browser.WaitForAsync("!!document.querySelector('.value-block button.counter-input.active')", "the reading's input active", 10);
        // 11600 is above the previous reading of 11545.
        await browser.PressKeysAsync("11600");
        await browser.TapButtonAsync("ЗБЕРЕГТИ ЗМІНИ");
        await browser.WaitForPageAsync("/Communal/CommunalItemsList");
        // The second bill's amount.
        await browser.TapSelectorAsync("button.btn-check-box-enter-sum");
        await browser.WaitForPageAsync("/Communal/EnterAmountPage");
        await browser.PressKeysAsync("50");
        await browser.TapButtonAsync("ЗБЕРЕГТИ СУМУ");
        await browser.WaitForPageAsync("/Communal/CommunalItemsList");

        // 100 + 50, checked by the server; from the cart the payer's full name, then paid in notes
        // with the commission (1 + 2 %).
        await browser.TapSelectorAsync("button.btn-next-big-margin-default");
        await browser.WaitForPageAsync("/MultiplyServices/MultiplyServices");
        // 150.00 is the meter bill's 100 plus the typed 50.
        await browser.TapButtonAsync("СПЛАТИТИ 150.00 ₴");
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("коваленко андрій");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/MultipleServices/Cash");
        // The commission is 1 + 2 % of 150 = 1 + 3 = 4, so the notes 100 + 50 + 2 + 2 = 154 cover
        // the total.
        foreach (int note in new[] { 100, 50, 2, 2 })
            kiosk.Validator.Insert(note);
        await browser.TapButtonAsync("СПЛАТИТИ 154.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        // Delivery may arrive as one object or as an array of payments; in either form exactly one
        // payment is expected.
        var payment = delivered is JsonArray payments ? Assert.Single(payments) : delivered;
        Assert.Contains("acc_number=1002003", payment.ToJsonString());
        // The cash amount is the full 154 inserted, commission included.
        Assert.Equal(154m, (decimal)payment["CashAmount"]);
    });

    [Fact]
    public Task Communal_bill_list_left_with_back_and_opened_again_goes_on_to_the_cart() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync();
        await using Browser browser = await EnterAccountAsync(kiosk, new
        {
            PayerInfos = new[] { new { Icon = "Person", Value = "Коваленко А.Б." } },
            CommunalUtilities = new object[] { new { ServiceName = "Вивіз сміття", PersonalAccountNumber = "1002003-02", Debt = 50, PayAmount = 50 } },
        });
        await browser.WaitForPageAsync("/Communal/CommunalItemsList");
        await browser.WaitForTextAsync("Вивіз сміття");

        // Back to the account, and the same bill list again.
        await browser.TapButtonAsync("НАЗАД");
        await browser.WaitForPageAsync("/Communal/CommunalAccountEnter");
        // The account is still typed, so ДАЛІ alone validates it again and reopens the list.
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Communal/CommunalItemsList");
        await browser.WaitForTextAsync("Вивіз сміття");

        await browser.TapSelectorAsync("button.btn-next-big-margin-default");
        await browser.WaitForPageAsync("/MultiplyServices/MultiplyServices");
        // Only the one bill of 50 is in the cart, so the total stays 50.00 after the list is
        // opened twice.
        await browser.WaitForTextAsync("СПЛАТИТИ 50.00 ₴");
    });

    [Fact]
    public Task Communal_select_value_page_lists_the_servers_values_and_a_value_searched_and_chosen_reaches_the_server() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync();
        // Two of the addresses share the same street and house, so the search below has to tell
        // them apart by flat number.
        string[] addresses = ["вул. Садова 14, кв. 3", "вул. Садова 14, кв. 21", "вул. Лісова 2, кв. 5"];
        await using Browser browser = await EnterAccountAsync(kiosk,
            new { SelectValuePage = new { InputIcon = "Tag", SelectValues = addresses.Select(a => new { Value = a }) } });
        await browser.WaitForPageAsync("/Communal/SelectValuePage");
        foreach (string address in addresses)
            await browser.WaitForTextAsync(address);

        // The search narrows the server's values to the one typed (the search page's digit keys are
        // those on the screen).
        await browser.TapSelectorAsync("button.header-search");
        await browser.WaitForPageAsync("/Communal/SelectValueSearchPage");
        // Of the three addresses, only "кв. 21" contains 21, so one button should remain.
        await browser.PressKeysAsync("21");
        await browser.WaitForAsync("[...document.querySelectorAll('button.btn-select-value')].map(b => b.innerText.trim()).join('|') === 'вул. Садова 14, кв. 21'", "the one value found");
        // Shown whole: its button is as wide as its text.
        Assert.True((bool)await browser.EvalAsync("[...document.querySelectorAll('button.btn-select-value')].every(b => b.scrollWidth <= b.clientWidth)"), "the value found is cut off");
        await browser.TapAsync("вул. Садова 14, кв. 21");
        // Validated again with the value chosen: on to the payer's full name and the cash page.
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("коваленко ганна");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        // Validation is sent more than once, first for the account and then with the chosen value,
        // so the last request is the one that carries the choice.
        var validated = (await kiosk.Server.ReceivedAsync("Payment/Validate")).Last();
        // The chosen value arrives as a JSON object serialised into one string.
        Assert.Equal("""{"Value":"вул. Садова 14, кв. 21"}""", (string)validated["Props"]!["communal_selected_value_data"]);
    });
}
