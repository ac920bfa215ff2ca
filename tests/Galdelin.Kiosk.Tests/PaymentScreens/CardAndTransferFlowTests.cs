using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The combined card-or-IBAN page, the recipient's full-name page and a held payment's information
/// page driven in the browser, on the kiosk that CardFlowTests sets up.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CardAndTransferFlowTests
{
    /// <summary>
    /// Its digits after "UA" are typed on the combined page, and the whole string is then expected
    /// on the IBAN service's page.
    /// </summary>
    private const string Iban = "UA743052990000026007233566001";

    [Fact]
    public Task Card_or_iban_page_refuses_a_wrong_check_digit_and_opens_the_iban_service_with_the_iban() => Task.Run(async () =>
    {
        // Starts without the NFC reader, so card and account data come only from the keyboard.
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            var uah = await context.Currencies.FindAsync(1);
            var group = await context.ServiceGroups.FindAsync(1);
            var provider = await context.Providers.FindAsync(1);
            context.Services.Add(CardFlowTests.Service(3, "IBAN transfer", "BNK/UserEnter", uah, group, provider));
            // The combined page's services: the card top-up (1) and the IBAN transfer (3).
            var combined = CardFlowTests.Service(4, "Card or IBAN", "CombinatedCreditCard/CreditCard", uah, group, provider);
            // The parameters' string values name the services the combined page hands over to.
            // They must match ids 1 (card top-up) and 3 (the IBAN transfer added above).
            combined.ServiceParams = [new() { Id = 1, Name = "CreditCardServiceId", StringValue = "1" }, new() { Id = 2, Name = "IbanServiceId", StringValue = "3" }];
            context.Services.Add(combined);
            await context.SaveChangesAsync();
        }
        // Reloads every loader so the two services written straight to kiosk.db become visible to
        // the running app before the catalogue is opened.
        foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
            await loader.LoadAsync();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card or IBAN");
        await browser.WaitForPageAsync("/CombinatedCreditCard/CreditCard");
        await browser.TapAsync("НА РАХУНОК");
        // Typing before the IBAN field is active would send the keys elsewhere.
        await browser.WaitForAsync("!!document.querySelector('.cc-iban-field .highlighted-field-active')", "the IBAN field taking the keys");
        // The 27 digits after UA, the last one wrong: the kiosk's message 2411 and the page stays.
        await browser.PressKeysAsync(Iban[2..^1] + "2");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForTextAsync("2411");
        // Tapping the last ДАЛІ, the one on the message window, dismisses the message; the wait
        // that follows shows the page did not move on.
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForPageAsync("/CombinatedCreditCard/CreditCard");
        // Clears the 27 digits already typed before the correct ones are entered.
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(Iban[2..]);
        await browser.TapButtonAsync("ДАЛІ");

        // The IBAN service opens with the IBAN entered and goes on by itself (its entry page takes
        // the combined page's hand-over) to the transfer's form, the IBAN filled in.
        await browser.WaitForPageAsync("/BNK/IbanEnterPage");
        await browser.WaitForTextAsync(Iban);
        // The page goes on only after the validation window has disappeared.
        await browser.WaitForAsync("!document.querySelector('.validation-container')", "the check's window closed");
    });

    [Fact]
    public Task Recipient_full_name_is_refused_when_not_the_account_holders_and_the_holders_goes_on_to_the_payment() => Task.Run(async () =>
    {
        // The server's answer to the card number asks for the recipient's full name (not the payer's).
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { need_confirm_full_name = "0", need_confirm_recipient_full_name = "1" });
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/recipients", new { ServiceID = 1, Account = "4111111111111111", FullName = "Шевченко Тарас" })).EnsureSuccessStatusCode();
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");

        await browser.WaitForPageAsync("/FullNameConfirm/EnterRecipientFullName");
        // Differs from the registered holder "Шевченко Тарас" in case and in one extra trailing
        // letter.
        await browser.PressKeysAsync("шевченко тарасе");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForTextAsync("ПІБ отримувача не відповідає рахунку");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForPageAsync("/FullNameConfirm/EnterRecipientFullName");
        // One erase removes that trailing letter, leaving "шевченко тарас". The move to the
        // payment page that follows shows the comparison ignores case.
        await browser.TapAsync("Стерти");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        // The card is shown masked: its first six and last four digits.
        await browser.WaitForTextAsync("411111******1111");
    });

    [Fact]
    public Task A_payment_the_server_holds_is_found_as_not_processed() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        string payId = await CardFlowTests.PaidCardTopUpAsync(kiosk, browser);
        (await kiosk.Server.Http.PostAsync($"/stub/held-payments?payId={payId}", null)).EnsureSuccessStatusCode();

        // Returns to the main menu to reach payment search.
        await browser.TapButtonAsync("ГОЛОВНЕ МЕНЮ");
        await browser.TapAsync("ПОШУК ПЛАТЕЖУ");
        await browser.WaitForPageAsync("/InfoPages/PaymentInfo");
        await browser.PressKeysAsync(payId);
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/InfoPages/PaymentInfoResult");
        await browser.WaitForTextAsync("ПЛАТІЖ НЕ ОБРОБЛЕНО");
    });
}
