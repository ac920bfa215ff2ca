using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Printers;
using Galdelin.Kiosk.Tests.Screens3;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Certificates;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Printers.Enum;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;
using ValidatorDevice;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;
using PaymentMethodType = Galdelin.Kiosk.Data.Model.Payments.PaymentMethodType;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;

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

    internal sealed class Kiosk : IAsyncDisposable
    {
        public ProcessingStandIn Server;
        public SerialPrinterStandIn Printer;
        public Device Validator;
        public WebApplication App;
        public string Url;

        public async ValueTask DisposeAsync()
        {
            try
            {
                if (App != null)
                {
                    var accessor = App.Services.GetRequiredService<ICertificateAccessor>();
                    await App.StopAsync();
                    await App.DisposeAsync();
                    CertificateStoreCollection.Clear(accessor);
                }
            }
            finally
            {
                Validator?.Dispose();
                Printer.Dispose();
                if (Server != null)
                    await Server.DisposeAsync();
            }
        }
    }

    /// <param name="validatorPort">The validator stand-in's port; null: the kiosk works without one.</param>
    internal static async Task<Kiosk> StartAsync(string validatorPort)
    {
        string root = TestPaths.NewRoot();
        var kiosk = new Kiosk { Printer = new SerialPrinterStandIn(root), Url = TestPaths.FreeUrl() };
        try
        {
            await SetUpAsync(kiosk, root, validatorPort);
            return kiosk;
        }
        catch
        {
            // A kiosk that did not start leaves no stand-in behind.
            await kiosk.DisposeAsync();
            throw;
        }
    }

    private static async Task SetUpAsync(Kiosk kiosk, string root, string validatorPort)
    {
        if (validatorPort != null)
        {
            kiosk.Validator = Device.Create("cashcode");
            kiosk.Validator.Start(validatorPort);
        }
        kiosk.Server = await ProcessingStandIn.StartAsync();
        byte[] certificate = CertificateStoreCollection.ImportKiosk(KioskId).RawData;
        (await kiosk.Server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", certificate)).EnsureSuccessStatusCode();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts",
            new { ServiceID = 27, Props = new Dictionary<string, string> { ["tel_number"] = "+38 (067) 123 45 67" } })).EnsureSuccessStatusCode();

        kiosk.App = Program.BuildApp([.. TestPaths.Args(root, kiosk.Url), $"--ApiOptions:Hosts:0={kiosk.Server.ApiUrl}"]);
        var settings = kiosk.App.Services.GetRequiredService<SettingsManager>().Settings;
        if (validatorPort != null)
        {
            var config = kiosk.App.Services.GetRequiredService<IDBSettingsConfig>();
            await config.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, "CashCode");
            await config.AddToKioskConfigSettingsAsync(DeviceType.CashValidator.GetConfigParameter(KioskConfigParameters.DevicePort), validatorPort);
            settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        }
        settings.PrintersSettings.Printers.Clear();
        settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = kiosk.Printer.Port, CutAfterPrint = true });

        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            var uah = new Currency { Id = 1, Name = "UAH" };
            var provider = new Provider { Id = 1, IsActive = true };
            var mobile = new ServiceGroup { Id = 1, Name = "Mobile" };
            var communal = new ServiceGroup { Id = 12, Name = "Communal" };
            for (int id = 1; id <= 30; id++)
            {
                context.Services.Add(new Service
                {
                    // Service 28's payment details are the fields the server gives its generic page.
                    Id = id, Name = $"Service {id}", SearchKeys = $"Service {id}", EntryPage = id == 28 ? "Generic/GenericPage" : "Mobile/Mobile_PhoneEnter",
                    Currency = uah, Provider = provider, ServiceGroup = id <= 27 ? mobile : communal, Activated = true,
                    PayMin = 1, PayMax = 5000, OnlineValidation = id is 27 or 28,
                    Commissions =
                    [
                        new Commission { PaymentMethod = PaymentMethod.Cash.GetId(), AmountFrom = 0, AmountTo = 100000, Sum = 1, Rate = 0.02m },
                        new Commission { PaymentMethod = PaymentMethod.Pos.GetId(), AmountFrom = 0, AmountTo = 100000, Sum = 0, Rate = 0.01m },
                    ]
                });
            }
            context.PaymentMethodTypes.Add(new PaymentMethodType { PayMethodId = PaymentMethod.Cash.GetId(), PaymentMethod = PaymentMethod.Cash.GetId(), PayMethodTypeId = (int)PaymentMethodTypes.Cash });
            context.PaymentMethodTypes.Add(new PaymentMethodType { PayMethodId = PaymentMethod.Pos.GetId(), PaymentMethod = PaymentMethod.Pos.GetId(), PayMethodTypeId = (int)PaymentMethodTypes.Pos });
            // The back office's kiosk properties are there (ads off), so the remote control's first
            // connect does not fetch them and restart the kiosk as it does after a fetch.
            context.KioskProperties.Add(new Galdelin.Kiosk.Data.Model.Kiosks.KioskProperty { Key = "IsAdEnabled", Value = "0" });
            // The footer's "НАЗАД" (uid 2571) in the other two languages.
            context.Translations.Add(new Translation { Language = context.Languages.Single(l => l.Name == "English"), TranslationId = 2571, Value = "BACK" });
            context.Translations.Add(new Translation { Language = context.Languages.Single(l => l.Name == "Russian"), TranslationId = 2571, Value = "ВЕРНУТЬСЯ" });
            await context.SaveChangesAsync();
        }

        await kiosk.App.StartAsync();
        // Ready once it has found the validator (or the null one) and the printer, and the server
        // allowed payments.
        var receiver = kiosk.App.Services.GetRequiredService<Galdelin.Kiosk.Common.IPaymentsReceiver>();
        for (int i = 0; i < 900 && receiver.State != Garvifen.BusinessObjects.PR.PrState.PR_WAIT; i++)
            await Task.Delay(100);
        // The start looks for the validator once; a search that missed the stand-in is made again,
        // as the service menu's reinitialisation makes it.
        if (validatorPort != null && receiver.Validator == null)
        {
            await receiver.InitializeValidator();
            for (int i = 0; i < 300 && receiver.State != Garvifen.BusinessObjects.PR.PrState.PR_WAIT; i++)
                await Task.Delay(100);
        }
        Assert.Equal(Garvifen.BusinessObjects.PR.PrState.PR_WAIT, receiver.State);
    }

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

    /// <summary>From the catalogue: service 1 for a phone number, the payer's name, to its cash page.</summary>
    internal static async Task ToCashPageAsync(Browser browser)
    {
        await browser.WaitForTextAsync("Communal", 120);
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

    internal static async Task ReceivingAsync(Galdelin.Kiosk.Common.IPaymentsReceiver receiver)
    {
        for (int i = 0; i < 300 && receiver.State != Garvifen.BusinessObjects.PR.PrState.PR_BUSY; i++)
            await Task.Delay(100);
        Assert.Equal(Garvifen.BusinessObjects.PR.PrState.PR_BUSY, receiver.State);
    }
}
