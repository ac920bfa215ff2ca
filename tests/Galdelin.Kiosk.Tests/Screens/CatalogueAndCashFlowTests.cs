using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Processing.ClientServices;
using Galdelin.Kiosk.Statistic;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.EntityFrameworkCore;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;
using PaymentMethodType = Galdelin.Kiosk.Data.Model.Payments.PaymentMethodType;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// The catalogue and the cash payment as a kiosk's customer goes through them, from the program's
/// start, in headless Chromium: kiosk.db holds what the back office sent (30 services in two
/// groups, each paid in cash or by card, the payment methods' types, English and Russian texts),
/// the processing server stand-in knows the kiosk and one customer account, the printer stand-in
/// takes the receipts, and the validator stand-in (or none, the null validator) takes the notes.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CatalogueAndCashFlowTests
{
    private const int KioskId = 4724;

    /// <summary>
    /// A service of the back office's catalogue as the kiosk's update reads it (the data contract's
    /// member names): its group, provider, category, limits, entry page, logo (a file the server serves) and
    /// a cash (1 + 2 %) and a card commission. Service 28's payment details are the fields the
    /// server gives its generic page; 27 and 28 are validated online. <paramref name="pageParam"/>:
    /// a parameter that puts the service on a place of the pages (FirstTopButton: the first top tile).
    /// </summary>
    private static object Catalogued(FlowKiosk kiosk, int id, string name, string pageParam = null)
    {
        // Its logo is no picture a browser draws, so the tile shows the service's name, as the
        // kiosk shows it for a logo that fails to load.
        string logo = Path.Combine(kiosk.ServerFiles, "content", "logos", $"{id}.png");
        Directory.CreateDirectory(Path.GetDirectoryName(logo));
        File.WriteAllText(logo, name);
        var group = id <= 27 ? new { groupId = 1, groupName = "Mobile" } : new { groupId = 12, groupName = "Communal" };
        return new
        {
            service = new
            {
                serviceId = id, serviceName = name, searchKeys = name, activated = true, payMin = 1, payMax = 5000, onlineValidation = id is 27 or 28,
                currency = new { currencyId = 1, currencyName = "UAH" }, group, groups = new[] { group }, provider = new { providerId = 1, activated = true },
                serviceCategory = new { ServiceCategoryId = 1, ServiceCategoryName = "Top-up" },
                servParams = new object[]
                {
                    new { page_param_id = id * 10 + 1, page_param_name = "EntryPage", varchar_value = id == 28 ? "Generic/GenericPage" : "Mobile/Mobile_PhoneEnter" },
                    new { page_param_id = id * 10 + 2, page_param_type = 3, page_param_name = "LogoImage", multimedia = new { MultimediaId = id, MultimediaCatalog = "logos", MultimediaName = $"{id}.png" } },
                    new { page_param_id = id * 10 + 3, page_param_name = pageParam, varchar_value = "1" },
                }[..(pageParam == null ? 2 : 3)],
            },
            PayCommissions = new[]
            {
                new { commId = id * 10 + 1, serviceId = id, PayMethodId = PaymentMethod.Cash.GetId(), amountFrom = 0, amountTo = 100000, commSum = 1m, commRate = 0.02m },
                new { commId = id * 10 + 2, serviceId = id, PayMethodId = PaymentMethod.Pos.GetId(), amountFrom = 0, amountTo = 100000, commSum = 0m, commRate = 0.01m },
            },
        };
    }

    private static async Task PostCatalogueAsync(FlowKiosk kiosk, IEnumerable<object> services) =>
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/back-office", new { ServicesInfo = services }, JsonSerializerOptions.Default)).EnsureSuccessStatusCode();

    /// <summary>
    /// The flow tests' kiosk (<paramref name="validatorPort"/> null: the kiosk works without a
    /// validator) whose catalogue, 30 services in two groups, the back office has; the program's
    /// start fetches it (the kiosk has none yet). kiosk.db holds the rest of what the back office
    /// sent: the payment methods' types, the kiosk's properties (ads off, checking in every 2 s),
    /// English and Russian texts; the server knows one customer account.
    /// </summary>
    internal static Task<FlowKiosk> StartAsync(string validatorPort) => FlowKiosk.StartAsync(KioskId, validatorPort, async kiosk =>
    {
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts",
            new { ServiceID = 27, Props = new Dictionary<string, string> { ["tel_number"] = "+38 (067) 123 45 67" } })).EnsureSuccessStatusCode();
        await PostCatalogueAsync(kiosk, Enumerable.Range(1, 30).Select(id => Catalogued(kiosk, id, $"Service {id}")));

        await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        context.PaymentMethodTypes.Add(new PaymentMethodType { PayMethodId = PaymentMethod.Cash.GetId(), PaymentMethod = PaymentMethod.Cash.GetId(), PayMethodTypeId = (int)PaymentMethodTypes.Cash });
        context.PaymentMethodTypes.Add(new PaymentMethodType { PayMethodId = PaymentMethod.Pos.GetId(), PaymentMethod = PaymentMethod.Pos.GetId(), PayMethodTypeId = (int)PaymentMethodTypes.Pos });
        // The back office's kiosk properties are there, so the remote control's first connect
        // does not fetch them and restart the kiosk as it does after a fetch.
        context.KioskProperties.Add(new Galdelin.Kiosk.Data.Model.Kiosks.KioskProperty { Key = "IsAdEnabled", Value = "0" });
        context.KioskProperties.Add(new Galdelin.Kiosk.Data.Model.Kiosks.KioskProperty { Key = nameof(KioskPropertyKeys.PingFrequency), Value = "2" });
        // The footer's "НАЗАД" (uid 2571) in the other two languages.
        context.Translations.Add(new Translation { Language = context.Languages.Single(l => l.Name == "English"), TranslationId = 2571, Value = "BACK" });
        context.Translations.Add(new Translation { Language = context.Languages.Single(l => l.Name == "Russian"), TranslationId = 2571, Value = "ВЕРНУТЬСЯ" });
        await context.SaveChangesAsync();
    });

    [Fact]
    public Task Back_offices_changed_catalogue_shows_after_the_update_command() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(validatorPort: null);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);
        await browser.TapUntilShownAsync("Mobile", "Service 25");
        Assert.Contains("Service 3", await browser.TextAsync());
        Assert.Contains("Service 5", await browser.TextAsync());

        // The back office renames service 3 and takes service 5 away; its command has the kiosk
        // update its services.
        await PostCatalogueAsync(kiosk, Enumerable.Range(1, 30).Where(id => id != 5).Select(id => Catalogued(kiosk, id, id == 3 ? "Prepaid 3" : $"Service {id}")));
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = 4, _args = "" })).EnsureSuccessStatusCode();
        await PaymentsStartTests.Until(async () => (await kiosk.Server.Http.GetStringAsync("/stub/commands/status")).Contains("Всего сервисов: 29"), "the update's status", 60);
        Assert.Contains("Обновлено: 1", await kiosk.Server.Http.GetStringAsync("/stub/commands/status"));

        await browser.TapAsync("ГОЛОВНЕ МЕНЮ");
        await browser.TapUntilShownAsync("Mobile", "Prepaid 3");
        Assert.DoesNotContain("Service 5", await browser.TextAsync());
        Assert.DoesNotContain("Service 3", await browser.TextAsync());
    });

    [Fact]
    public Task Service_the_back_office_puts_in_the_first_top_tile_shows_there_after_the_update_command_and_is_paid_from_it() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync("/dev/ttyS164");
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);

        // The back office marks service 1 FirstTopButton; its command has the kiosk update its services.
        await PostCatalogueAsync(kiosk, Enumerable.Range(1, 30).Select(id => Catalogued(kiosk, id, $"Service {id}", id == 1 ? "FirstTopButton" : null)));
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = 4, _args = "" })).EnsureSuccessStatusCode();
        await PaymentsStartTests.Until(async () => (await kiosk.Server.Http.GetStringAsync("/stub/commands/status")).Contains("Обновлено: 1"), "the update's status", 60);
        await browser.WaitForAsync("document.querySelector('.btn-top-service')?.innerText.trim() === 'Service 1'", "service 1 in the first top tile");

        // Tapped there: its phone page, the payer's name, the cash page; a note pays it.
        await ToCashPageAsync(browser, fromTopTile: true);
        await ReceivingAsync(kiosk.Receiver);
        kiosk.Validator.Insert(50);
        await browser.WaitForAsync("[...document.querySelectorAll('button')].some(b => b.innerText.includes('СПЛАТИТИ 50.00') && !b.disabled)",
            "the pay button, enabled once the note is booked");
        await browser.TapUntilShownAsync("СПЛАТИТИ 50.00 ₴", "ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        Assert.Equal(1, (int)Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"))["ServiceID"]);
    });

    [Fact]
    public Task Catalogue_pages_languages_and_search_lead_to_a_service_whose_phone_the_server_checks() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(validatorPort: null);
        // The start page gives way to the catalogue once the payments receiver is ready.
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);
        Assert.EndsWith("/blazor/", (string)await browser.EvalAsync("location.href"));

        // The language selector (on the main view): a group's footer follows the chosen language.
        foreach (var (shown, chosen, back) in new[] { ("УКР", "English", "BACK"), ("ENG", "Русский", "ВЕРНУТЬСЯ"), ("РУС", "Українська", "НАЗАД") })
        {
            await browser.TapUntilShownAsync(shown, chosen);
            await browser.TapAsync(chosen);
            await browser.TapUntilShownAsync("Mobile", back);
            await browser.TapAsync("ГОЛОВНЕ МЕНЮ");
            await browser.WaitForAsync("!document.querySelector('.services-block.extended')", "the main view");
        }

        // A group's services, 25 a page.
        await browser.TapUntilShownAsync("Mobile", "Service 25");
        Assert.DoesNotContain("Service 26", await browser.TextAsync());
        await browser.TapUntilShownAsync("ВПЕРЕД", "Service 27");
        Assert.DoesNotContain("Service 25", await browser.TextAsync());

        // The search, by the service's number, then the service found.
        await browser.TapUntilShownAsync("ПОШУК ПОСЛУГ", "СТАТУС ПЛАТЕЖУ");
        Assert.EndsWith("/blazor/Search/SearchPage", (string)await browser.EvalAsync("location.href"));
        await browser.TypeAsync("27");
        await browser.WaitForTextAsync("Service 27");
        await browser.TapUntilShownAsync("Service 27", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");

        // A number the back office does not know: the server refuses it and the page says so.
        await browser.TypeAsync("0501234567");
        await browser.WaitForTextAsync("+38 (050) 123 45 67");
        await browser.TapUntilShownAsync("ДАЛІ", "не може бути здійснений");
        Assert.Contains("+38 (050) 123 45 67", (string)await browser.EvalAsync("document.querySelector('.popup-container').innerText"));
        await browser.TapSelectorAsync(".popup-container .btn-back");
        await browser.WaitForAsync("!document.querySelector('.popup-container')", "the message closed");

        // The customer's own number, which the server knows: the next step, the payer's full name.
        await browser.TapAsync("Стерти все");
        await browser.TypeAsync("0671234567");
        await browser.WaitForTextAsync("+38 (067) 123 45 67");
        await browser.TapUntilShownAsync("ДАЛІ", "Введіть ваше П.І.Б.");
        var checkedNumbers = (await kiosk.Server.ReceivedAsync("Payment/Validate")).Select(b => (string)b["Props"]["tel_number"]);
        Assert.Equal(["+38 (050) 123 45 67", "+38 (067) 123 45 67"], checkedNumbers);
    });

    [Fact]
    public Task Service_chosen_in_a_group_after_stepping_back_out_of_a_button_there_is_counted_with_the_group() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(validatorPort: null);
        bool enabled = kiosk.Settings.StatisticsSettings.EnableServicesStatistic;
        kiosk.Settings.StatisticsSettings.EnableServicesStatistic = true;
        try
        {
            // The back office adds a button to the Mobile group that holds services 2 and 3; its
            // command has the kiosk update its services.
            string image = Path.Combine(kiosk.ServerFiles, "content", "logos", "100.png");
            File.WriteAllText(image, "Bundle");
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/back-office", new
            {
                ButtonsInfo = new[] { new { ID = 100, GroupId = 1, Name = "Bundle", Activated = true, ServiceIds = new[] { 2, 3 },
                    UniversalImage = new { MultimediaId = 100, MultimediaCatalog = "logos", MultimediaName = "100.png" } } },
            }, JsonSerializerOptions.Default)).EnsureSuccessStatusCode();
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = 4, _args = "" })).EnsureSuccessStatusCode();
            await PaymentsStartTests.Until(async () => (await kiosk.Server.Http.GetStringAsync("/stub/commands/status")).Contains("Оновлено кнопок: 1"), "the update's status", 60);

            // In the group, into the button and back out of it, then service 1 of the group.
            await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
            await browser.WaitForTextAsync("Communal", 120);
            await browser.TapUntilShownAsync("Mobile", "Bundle");
            await browser.TapAsync("Bundle");
            await browser.WaitForAsync("!document.body.innerText.includes('Service 24')", "the button's services");
            Assert.Contains("Service 3", await browser.TextAsync());
            await browser.TapUntilShownAsync("НАЗАД", "Service 24");
            await browser.TapUntilShownAsync("Service 1", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");

            var rows = new List<Galdelin.Kiosk.Data.Model.Statistic.ServiceStatistic>();
            for (int i = 0; i < 50 && rows.Count == 0; i++, await Task.Delay(100))
            {
                await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
                rows = await context.ServicesStatistic.AsNoTracking().Where(r => r.ServiceId == 1).ToListAsync();
            }
            var row = Assert.Single(rows);
            Assert.Equal(((int?)1, (int?)null), (row.ServGroupId, row.ButtonId));
        }
        finally
        {
            kiosk.Settings.StatisticsSettings.EnableServicesStatistic = enabled;
        }
    });

    [Fact]
    public void Main_menus_more_groups_entry_moves_the_group_window_at_each_tap()
    {
        // 25 groups, 10 shown: each tap on the "more" entry (group 0) moves the window and signals it.
        var display = new ClientServicesDisplayContext(null, new StatisticsManager(null, null, null)) { GroupCount = 25 };
        var offsets = new List<int>();
        using var watching = display.AsObservable().Subscribe(d => offsets.Add(d.GroupOffset));
        display.ChangeGroupId(0);
        display.ChangeGroupId(0);
        Assert.Equal([0, 9, 18], offsets);
    }

    [Fact]
    public Task Cash_payment_goes_from_the_service_through_the_full_name_the_amount_and_the_notes_to_the_printed_receipt() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync("/dev/ttyS161");
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await ToCashPageAsync(browser);

        // The cash page, its exact amount: one over the service's maximum is refused with the
        // limit's message; 50 is taken, 52 to pay with the cash commission (1 + 2 %).
        await browser.WaitForTextAsync("ВНЕСІТЬ ГОТІВКУ");
        Assert.Contains("+38 (050) 123 45 67", await browser.TextAsync());
        var receiver = kiosk.App.Services.GetRequiredService<Galdelin.Kiosk.Common.IPaymentsReceiver>();
        await ReceivingAsync(receiver);
        await browser.TapUntilShownAsync("ВКАЗАТИ ТОЧНУ СУМУ", "ВВЕДІТЬ СУМУ ПОПОВНЕННЯ");
        await browser.TypeAsync("6000");
        await browser.WaitForTextAsync("ЛІМІТ ПЕРЕВИЩЕНО!");
        Assert.Contains("Максимальна сума платежу - 5 000.00 грн.", await browser.TextAsync());
        await browser.TapSelectorAsync(".popup-container .message-box-close-btn");
        await browser.WaitForAsync("!document.querySelector('.popup-container')", "the message closed");
        await browser.TypeAsync("50");
        await browser.WaitForTextAsync("СПЛАТИТИ 52.00 ₴");
        await browser.TapUntilShownAsync("СПЛАТИТИ 52.00 ₴", "ВНЕСІТЬ ГОТІВКУ");

        // The notes the validator takes, then the pay button.
        await ReceivingAsync(receiver);
        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(2);
        await browser.WaitForAsync("[...document.querySelectorAll('button')].some(b => b.innerText.includes('СПЛАТИТИ 52.00') && !b.disabled)",
            "the pay button, enabled once the notes are booked");
        await browser.TapUntilShownAsync("СПЛАТИТИ 52.00 ₴", "ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");

        // The final page shows the receipt the server made; the customer has it printed.
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            var stored = await context.Payments.Include(p => p.Bills).AsNoTracking().SingleAsync();
            Assert.Equal(1, stored.ServiceId);
            Assert.NotNull(stored.CloseDate);
            Assert.Equal(52m, stored.CashAmount);
            Assert.Equal(50m, stored.PayAmount);
            Assert.Equal(2m, stored.CommAmount);
            Assert.Equal(new[] { 50m, 2m }, stored.Bills.OrderBy(b => b.Id).Select(b => b.Denomination));
            Assert.Contains($"Payment {stored.Id}", await browser.TextAsync());
            var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
            Assert.Equal(stored.Id, (long)delivered["Id"]);

            await browser.TapAsync("ДРУКУВАТИ ЧЕК");
            // The receipt comes through the serial line a line at a time: wait for its last line.
            for (int i = 0; i < 100 && !Encoding.UTF8.GetString(kiosk.Printer.Printed()).Contains("Commission: 2"); i++)
                await Task.Delay(200);
            string printed = Encoding.UTF8.GetString(kiosk.Printer.Printed());
            Assert.Contains($"Payment {stored.Id}", printed);
            Assert.Contains("Cash: 52", printed);
        }
    });

    /// <summary>
    /// From the catalogue: service 1 (in its group, or in the main view's top tile) for a phone
    /// number, the payer's name, to its cash page.
    /// </summary>
    internal static async Task ToCashPageAsync(Browser browser, bool fromTopTile = false)
    {
        await browser.WaitForTextAsync("Communal", 120);
        if (!fromTopTile)
            await browser.TapUntilShownAsync("Mobile", "Service 25");
        await browser.TapUntilShownAsync("Service 1", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
        await browser.TypeAsync("0501234567");
        await browser.WaitForTextAsync("+38 (050) 123 45 67");
        await browser.TapUntilShownAsync("ДАЛІ", "Введіть ваше П.І.Б.");

        // Each payment asks for the payer's full name, which the server confirms.
        await browser.TypeAsync("Шевченко Тарас");
        await browser.WaitForTextAsync("Шевченко Тарас");
        await browser.TapUntilShownAsync("ДАЛІ", "ВНЕСІТЬ ГОТІВКУ");
    }

    /// <summary>From the start page: the search, by the service's number, to service 27's phone page.</summary>
    internal static async Task ToSearchedServicePageAsync(Browser browser)
    {
        await browser.WaitForTextAsync("Communal", 120);
        await browser.TapUntilShownAsync("ПОШУК ПОСЛУГ", "СТАТУС ПЛАТЕЖУ");
        await browser.TypeAsync("27");
        await browser.WaitForTextAsync("Service 27");
        await browser.TapUntilShownAsync("Service 27", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
    }

    internal static async Task ReceivingAsync(Galdelin.Kiosk.Common.IPaymentsReceiver receiver)
    {
        for (int i = 0; i < 300 && receiver.State != Garvifen.BusinessObjects.PR.PrState.PR_BUSY; i++)
            await Task.Delay(100);
        Assert.Equal(Garvifen.BusinessObjects.PR.PrState.PR_BUSY, receiver.State);
    }
}
