using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// An IBAN transfer driven in the browser, on the kiosk that CardFlowTests sets up with a transfer
/// service added to its catalogue: the kiosk checks the IBAN's check digits, the processing server
/// (the stand-in, which knows the recipient) asks for the recipient's tax number and checks it.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class IbanFlowTests
{
    private const string Iban = "UA743052990000026007233566001";

    [Fact]
    public Task Iban_transfer_refuses_a_wrong_check_digit_and_a_wrong_tax_number_and_is_paid_to_the_final_page() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            var service = CardFlowTests.Service(3, "IBAN transfer", "IbanTransfers/IbanEnter", await context.Currencies.FindAsync(1),
                await context.ServiceGroups.FindAsync(1), await context.Providers.FindAsync(1));
            service.OnlineValidation = true;
            // The tax number input's masks, a service parameter of the service.
            ServiceParam Mask(int id, string name, string value) => new() { Id = id, ParentId = 1, Name = name, StringValue = value };
            service.ServiceParams = [new() { Id = 1, Name = "PayerInn" }, Mask(2, "CompleteMask", @"^\d{10}$"), Mask(3, "ProcessMask", @"^\d{0,10}$"), Mask(4, "DisplayPattern", "**********")];
            context.Services.Add(service);
            await context.SaveChangesAsync();
        }
        foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
            await loader.LoadAsync();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/iban-recipients", new { ServiceID = 3, Iban, TaxNumber = "3111111116" })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("IBAN transfer");
        await browser.WaitForPageAsync("/IbanTransfers/IbanEnter");
        // The 27 digits after UA, the last one wrong: the kiosk's message 2411 (its text comes with
        // the server's translations) and the page stays.
        await browser.PressKeysAsync(Iban[2..^1] + "2");
        await browser.TapButtonAsync("ПРОДОВЖИТИ");
        await browser.WaitForTextAsync("2411");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(Iban[2..]);
        await browser.TapButtonAsync("ПРОДОВЖИТИ");

        // The server knows the IBAN and asks for its recipient's tax number; a wrong one is refused.
        await browser.WaitForPageAsync("/IbanTransfers/EnterTaxNumber");
        await browser.PressKeysAsync("3111111117");
        await browser.TapButtonAsync("ПРОДОВЖИТИ");
        await browser.WaitForTextAsync("ІПН не відповідає рахунку отримувача");
        await browser.TapButtonAsync("НАЗАД", last: true);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync("3111111116");
        await browser.TapButtonAsync("ПРОДОВЖИТИ");

        // Accepted: the payer's full name, then the payment.
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        kiosk.Validator.Insert(100);
        await browser.TapButtonAsync("СПЛАТИТИ 100.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        await browser.WaitForTextAsync("Paid: 97.0");
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        Assert.Contains(Iban, delivered.ToJsonString());
    });

    [Fact]
    public Task Bank_transfer_refuses_a_wrong_check_digit_takes_the_payers_details_and_is_paid_to_the_final_page() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            var service = CardFlowTests.Service(3, "Bank transfer", "BNK/UserEnter", await context.Currencies.FindAsync(1),
                await context.ServiceGroups.FindAsync(1), await context.Providers.FindAsync(1));
            service.OnlineValidation = true;
            // The form's inputs, each a service parameter with its complete mask.
            string[][] inputs = [["IBAN", @"^UA\d{27}$"], ["DestOKPO", @"^\d{8,10}$"], ["PayerName", ".{3}"], ["DestName", ".{3}"], ["TranDest", ".{3}"]];
            service.ServiceParams = [.. inputs.SelectMany((input, i) => new ServiceParam[]
                { new() { Id = 2 * i + 1, Name = input[0] }, new() { Id = 2 * i + 2, ParentId = 2 * i + 1, Name = "CompleteMask", StringValue = input[1] } })];
            context.Services.Add(service);
            await context.SaveChangesAsync();
        }
        foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
            await loader.LoadAsync();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/iban-recipients", new { ServiceID = 3, Iban, TaxNumber = "31111111" })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Bank transfer");
        await browser.WaitForPageAsync("/BNK/UserEnter");
        // The 27 digits after UA, the last one wrong: the kiosk's message 2411 and the page stays.
        await browser.PressKeysAsync(Iban[2..^1] + "2");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForTextAsync("2411");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(Iban[2..]);
        await browser.TapButtonAsync("ДАЛІ");

        // The form, the IBAN filled in: the keyboard opens on each empty field in turn (phone,
        // recipient's tax number, payer, recipient, purpose); once it closes, the page's Next (the
        // offer is agreed by default) and the server's check; then the amount and the payer's full name.
        await browser.WaitForPageAsync("/BNK/IbanEnterPage");
        foreach (string keys in new[] { "0671234567", "31111111", "шевченко тарас", "ромашка", "оплата" })
        {
            await browser.WaitForAsync("![...document.querySelectorAll('button')].some(b => b.offsetParent !== null && !b.disabled && b.innerText.trim() === 'ДАЛІ')",
                "the next empty field's keyboard");
            await browser.PressKeysAsync(keys);
            await browser.TapButtonAsync("ДАЛІ", last: true);
        }
        await browser.WaitForAsync("![...document.querySelectorAll('button.number-key, button.text-key')].some(b => b.offsetParent !== null)", "the keyboard closed");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/AdditionalPages/EnterAmount");
        await browser.PressKeysAsync("50");
        await browser.TapButtonAsync("СПЛАТИТИ 52.00 ₴");
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(2);
        await browser.TapButtonAsync("СПЛАТИТИ 52.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        await browser.WaitForTextAsync("Paid: 50.0");
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        Assert.Contains(Iban, delivered.ToJsonString());
    });
}
