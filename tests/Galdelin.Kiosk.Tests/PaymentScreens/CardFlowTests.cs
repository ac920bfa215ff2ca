using System.Net.Http.Json;
using System.Text.Json;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.DB;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The card screens driven in the browser from the program's start, as a customer taps them. The
/// kiosk is left as its service engineer leaves it: the card terminal (the ECR stand-in at
/// 127.0.0.1:2100) found, the back office's payment methods for its serial fetched by the server's
/// command (card payments, type Pos, and cash), the validator and printer stand-ins, a card top-up
/// service and a mobile service in the catalogue, each with a card and a cash commission.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CardFlowTests
{
    private const int KioskId = 4737;
    private const string ValidatorPort = "/dev/ttyS77";

    internal static Service Service(int id, string name, string entryPage, Currency uah, ServiceGroup group, Provider provider) => new()
    {
        Id = id, Name = name, EntryPage = entryPage, Currency = uah, ServiceGroup = group, Provider = provider,
        Activated = true, PayMin = 1, PayMax = 5000,
        Commissions =
        [
            new Commission { PaymentMethod = PaymentMethod.Pos.GetId(), AmountFrom = 0, AmountTo = 100000, Sum = 1, Rate = 0.02m },
            new Commission { PaymentMethod = PaymentMethod.Cash.GetId(), AmountFrom = 0, AmountTo = 100000, Sum = 1, Rate = 0.02m },
        ],
    };

    internal static async Task<FlowKiosk> StartAsync(bool nfc)
    {
        void Devices(FlowKiosk kiosk)
        {
            var device = kiosk.Settings.DeviceSettings;
            (device.UseNfcReader, device.UsePosTerminal, device.PosType, device.PosConnectionType, device.PosIpAddress, device.PosIpPort) = (nfc, true, "", "TCP_IP", "127.0.0.1", "2100");
            kiosk.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
            // The settings file is the machine's: the customers' skin, whatever another run left.
            kiosk.Settings.UISettings.Skin = "Default";
        }
        var kiosk = await FlowKiosk.StartAsync(KioskId, ValidatorPort, async kiosk =>
        {
            Devices(kiosk);
            await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
            // Checking in every 2 s; a kiosk with its properties (an empty table would be filled
            // from the server and the machine restarted).
            context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.PingFrequency), Value = "2" });
            var uah = new Currency { Id = 1, Name = "UAH" };
            var provider = new Provider { Id = 1, IsActive = true };
            var mobile = new ServiceGroup { Id = 1, Name = "Mobile" };
            context.Services.Add(Service(1, "Card top-up", "CreditCard/CardNumberEnter", uah, mobile, provider));
            context.Services.Add(Service(2, "Mobile top-up", "Mobile/Mobile_PhoneEnter", uah, mobile, provider));
            await context.SaveChangesAsync();
        });
        try
        {
            Devices(kiosk);
            // The ECR stand-in's serial for the terminal's address, the same in every run.
            string serial = "1856257926";
            var methods = JsonDocument.Parse("""
                {"PosPayMethodId":9,"PaymentMethodTypes":[
                  {"PayMethodId":9,"PayMethodTypeId":4,"IsPaymentMethodVerified":true},
                  {"PayMethodId":1,"PayMethodTypeId":1,"IsPaymentMethodVerified":true}]}
                """);
            (await kiosk.Server.Http.PostAsJsonAsync($"/stub/payment-methods?posSerial={serial}", methods)).EnsureSuccessStatusCode();
            // The engineer's terminal search (service menu), then the back office's command to fetch
            // the payment methods of its serial.
            using (var search = kiosk.App.Services.GetRequiredService<global::Interfaces.Device.IDeviceSearchManager<global::Interfaces.PosTerminal.IPosTerminal>>())
                Assert.True(search.Search());
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = 32, _args = "" })).EnsureSuccessStatusCode();
            var store = kiosk.App.Services.GetRequiredService<IDBPaymentMethodManager>();
            await PaymentsStartTests.Until(() => Task.FromResult(store.GeveldeNixMethodTypes().Count == 2), "the payment methods of the terminal's serial are stored", 60);
            return kiosk;
        }
        catch
        {
            await kiosk.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    /// A card kiosk whose card top-up (service 1) the server validates, answering the card number with
    /// the account's variables <paramref name="vars"/>; beside it the back office's kiosk <paramref name="properties"/>.
    /// </summary>
    internal static async Task<FlowKiosk> StartValidatedOnlineAsync(object vars, params KioskProperty[] properties)
    {
        var kiosk = await StartAsync(nfc: false);
        try
        {
            await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                (await context.Services.FindAsync(1))!.OnlineValidation = true;
                context.KioskProperties.AddRange(properties);
                await context.SaveChangesAsync();
            }
            await kiosk.App.Services.GetRequiredService<global::Interfaces.IServiceDictionary>().LoadAsync();
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts", new { ServiceID = 1, Props = new { }, Vars = vars })).EnsureSuccessStatusCode();
            return kiosk;
        }
        catch
        {
            await kiosk.DisposeAsync();
            throw;
        }
    }

    /// <summary>A card lies on the reader while the page takes it, and is taken away whatever happens.</summary>
    private static async Task OnReaderAsync(System.Diagnostics.Process card, Func<Task> seen)
    {
        try
        {
            await seen();
        }
        finally
        {
            DeviceStandIns.Remove(card);
        }
    }

    /// <summary>From the card number page: a good number, the payer's name, 100 in notes, to the final page.</summary>
    internal static async Task PayCardTopUpAsync(FlowKiosk kiosk, Browser browser)
    {
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");
        // A card top-up asks for the payer's full name, which the server confirms.
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");

        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        await browser.WaitForTextAsync("411111******1111");
        kiosk.Validator.Insert(100);
        await browser.TapButtonAsync("СПЛАТИТИ 100.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
    }

    /// <summary>From the catalogue: a card top-up paid to the final page; the id of the payment delivered.</summary>
    internal static async Task<string> PaidCardTopUpAsync(FlowKiosk kiosk, Browser browser)
    {
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await PayCardTopUpAsync(kiosk, browser);
        return Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"))["Id"]!.ToJsonString();
    }

    [Fact]
    public Task Card_top_up_refuses_a_number_with_a_wrong_check_digit_and_is_paid_to_the_final_page() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(nfc: false);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");

        await browser.PressKeysAsync("4111111111111112");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForTextAsync("Номер картки введено невірно");
        await browser.TapButtonAsync("ДАЛІ", last: true);

        await browser.TapAsync("Стерти все");
        await PayCardTopUpAsync(kiosk, browser);
        // The server's receipt: 97 paid on, 1 + 2 % commission.
        await browser.WaitForTextAsync("Paid: 97.0");
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        Assert.Contains("4111111111111111", delivered.ToJsonString());
    });

    [Fact]
    public Task Nfc_card_fills_the_card_page_and_a_cart_of_two_services_is_paid_at_once() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(nfc: true);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");

        // A card whose number the reader cannot take (15 digits): the kiosk's message 2077 (its
        // text comes with the server's translations) and the page stays.
        await OnReaderAsync(DeviceStandIns.Card("378282246310005", "2712"), () => browser.WaitForTextAsync("2077"));
        await browser.TapButtonAsync("ДАЛІ", last: true);

        // A card read: its number is taken and the page moves on by itself.
        await OnReaderAsync(DeviceStandIns.Card("5500000000000004", "2712", "mastercard"), () => browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage"));
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        await browser.WaitForTextAsync("550000******0004");

        // Into the cart with its amount, then a second service.
        await browser.TapAsync("ДОДАТИ ПЛАТІЖ У КОШИК");
        await browser.WaitForPageAsync("/AdditionalPages/EnterAmount");
        await browser.PressKeysAsync("20");
        await browser.TapButtonAsync("СПЛАТИТИ 21.40 ₴");
        await browser.WaitForPageAsync("/MultiplyServices/MultiplyServices");
        await browser.TapSelectorAsync("button.add-service-btn");
        await browser.WaitForPageAsync("/MultiplyServices/MultiplyServicesShow");
        // The top tiles the back office left empty are empty and take no tap: not the cart's payment.
        await browser.WaitForAsync("(t => t.length === 2 && t.every(b => b.disabled && !b.innerText.trim()))([...document.querySelectorAll('.btn-top-service')])", "the empty top tiles", 10);
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Mobile top-up");
        await browser.WaitForPageAsync("/Mobile/Mobile_PhoneEnter");
        await browser.PressKeysAsync("0501234567");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/AdditionalPages/EnterAmount");
        await browser.PressKeysAsync("30");
        await browser.TapButtonAsync("СПЛАТИТИ 31.60 ₴");
        await browser.WaitForPageAsync("/MultiplyServices/MultiplyServices");
        await browser.WaitForTextAsync("2 платежів у кошику");
        // Each control a payer uses there (each payment's checkbox, sum and delete, the pager's two
        // buttons, the footer's three) lies inside the window, the element a tap at its centre reaches.
        var controls = (await browser.EvalAsync("""
            [...document.querySelectorAll('.checkbox-rest input, .btn-user-money-input-with-commission, .btn-delete-service, .paging-communal-button, footer button')]
              .map(e => { const b = e.getBoundingClientRect(), at = document.elementFromPoint(b.left + b.width / 2, b.top + b.height / 2);
                          return b.left >= 0 && b.top >= 0 && b.right <= innerWidth && b.bottom <= innerHeight && !!at && e.contains(at)
                            ? 'tappable' : `${e.className}: ${at ? at.outerHTML.slice(0, 100) : 'out of the window'}`; })
            """))!.AsArray().Select(c => (string)c).ToArray();
        Assert.Equal(11, controls.Length);
        Assert.All(controls, c => Assert.Equal("tappable", c));

        // Both at once: 20 + 30 with their commissions (1 + 2 % each), 53.00 in notes.
        await browser.TapButtonAsync("СПЛАТИТИ 53.00 ₴");
        await browser.WaitForPageAsync("/Receive/MultipleServices/Cash");
        await browser.WaitForTextAsync("+38 (050) 123 45 67");
        foreach (int note in new[] { 50, 2, 1 })
            kiosk.Validator.Insert(note);
        await browser.TapButtonAsync("СПЛАТИТИ 53.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        await PaymentsStartTests.Until(async () => (await kiosk.Server.ReceivedAsync("Payment/Delivery")).Length == 2, "both payments are delivered", 60);
        var delivered = string.Join("\n", (await kiosk.Server.ReceivedAsync("Payment/Delivery")).Select(d => d.ToJsonString()));
        Assert.Contains("5500000000000004", delivered);
        Assert.Contains("(050) 123 45 67", delivered);
    });
}

/// <summary>The kiosk's pages, as the screens' tests wait for them.</summary>
internal static class KioskBrowser
{
    /// <summary>Waits until the app has loaded the page (its path under /blazor).</summary>
    public static Task WaitForPageAsync(this Browser browser, string page) =>
        browser.WaitForAsync($"location.pathname === {JsonSerializer.Serialize("/blazor" + page)}", $"the page {page}");
}
