using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Screens;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The credentials pages and the middleware pages the page router opens between them and the
/// server's validation, driven in the browser from the program's start on the kiosk that
/// CardFlowTests sets up: a service whose catalogue entry page asks for a login, the payer's phone
/// the service asks for, and the payer's full name the server asks for in a popup.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CredentialsFlowTests
{
    private const int ServiceId = 3;

    [Fact]
    public Task Login_asks_for_the_payers_phone_refuses_another_operators_code_and_an_unknown_login_and_goes_on_to_the_payment() => Task.Run(async () =>
    {
        // The back office's login service: a login of 4 signs or more, the payer's phone of code 050 asked for.
        await using var kiosk = await StartAsync("Login/CredentialsEnter", new { acc_number = "тарас" },
            new() { Id = 301, SubItem = "AgreementID", Name = "CompleteMask", StringValue = @"^\S{4,}$" },
            new() { Id = 302, Name = "NeedEnterPhoneNumber", StringValue = "1" },
            new() { Id = 303, SubItem = "Phone", Name = "Codes", StringValue = "050" });
        await using Browser browser = await OpenAsync(kiosk, "/Login/CredentialsEnter");
        await browser.PressKeysAsync("тарасе");
        await browser.TapButtonAsync("ДАЛІ");

        // The phone page takes no 9 after the 0 of code 050.
        await browser.WaitForPageAsync("/MiddlewarePages/PhoneEnter");
        await browser.PressKeysAsync("09");
        await browser.WaitForAsync("!!document.querySelector('.error-input')", "the phone refused", 10);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync("0501234567");
        // The server knows no such login: back to the login page.
        await browser.TapUntilShownAsync("ДАЛІ", "не може бути здійснений");
        await browser.TapButtonAsync("НАЗАД", last: true);
        await browser.TapButtonAsync("НАЗАД");
        await browser.WaitForPageAsync("/Login/CredentialsEnter");
        await browser.TapAsync("Стерти");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/MiddlewarePages/PhoneEnter");
        await browser.TapButtonAsync("ДАЛІ");
        await PayAsync(kiosk, browser, "шевченко тарас");
        Assert.Contains("(050) 123 45 67", Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery")).ToJsonString());
    });

    [Fact]
    public Task Two_account_parameters_are_typed_in_keyboard_popups_an_unknown_pair_is_refused_and_the_right_one_goes_on_to_the_payment() => Task.Run(async () =>
    {
        // The contract's CS number of 6 digits and its ID of 4.
        await using var kiosk = await StartAsync("TwoAccountParameters/CredentialsEnter", new { acc_number = "123456", additional_parameter1 = "2024" },
            new() { Id = 301, SubItem = "AgreementID", Name = "CompleteMask", StringValue = @"^\d{6}$" },
            new() { Id = 302, SubItem = "AdditionalParameter1", Name = "CompleteMask", StringValue = @"^\d{4}$" });
        await using Browser browser = await OpenAsync(kiosk, "/TwoAccountParameters/CredentialsEnter");
        await TypeInPopupAsync(browser, 0, "123456");
        await TypeInPopupAsync(browser, 1, "2025");
        await browser.TapUntilShownAsync("ДАЛІ", "не може бути здійснений");
        await browser.TapButtonAsync("НАЗАД", last: true);
        await TypeInPopupAsync(browser, 1, "2024");
        await browser.TapButtonAsync("ДАЛІ");
        await PayAsync(kiosk, browser, "шевченко тарас");
    });

    [Fact]
    public Task Full_name_popup_the_server_asks_for_keeps_next_off_for_a_one_letter_first_name_and_goes_on_to_the_payment() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { need_enter_full_name = "1" });
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");

        await browser.WaitForTextAsync("Введіть ваше П.І.Б. повністю:");
        await browser.PressKeysAsync("шевченко т");
        await browser.WaitForAsync("[...document.querySelectorAll('button')].filter(b => b.offsetParent !== null && b.innerText.trim() === 'ДАЛІ').pop()?.disabled === true",
            "the popup's next off", 10);
        await browser.PressKeysAsync("арас");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        // The payer's full name is then confirmed as typed.
        await PayAsync(kiosk, browser, "");
    });

    /// <summary>
    /// The card kiosk with the service of the entry page in its catalogue, validated by the server,
    /// which knows the account's requisites.
    /// </summary>
    private static async Task<FlowKiosk> StartAsync(string entryPage, object account, params ServiceParam[] parameters)
    {
        var kiosk = await CardFlowTests.StartAsync(nfc: false);
        try
        {
            await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                var service = CardFlowTests.Service(ServiceId, "Login top-up", entryPage, await context.Currencies.FindAsync(1),
                    await context.ServiceGroups.FindAsync(1), await context.Providers.FindAsync(1));
                service.OnlineValidation = true;
                service.ServiceParams = [.. parameters];
                context.Services.Add(service);
                await context.SaveChangesAsync();
            }
            foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
                await loader.LoadAsync();
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts", new { ServiceID = ServiceId, Props = account, Vars = new { } })).EnsureSuccessStatusCode();
            return kiosk;
        }
        catch
        {
            await kiosk.DisposeAsync();
            throw;
        }
    }

    private static async Task<Browser> OpenAsync(FlowKiosk kiosk, string page)
    {
        Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Login top-up");
        await browser.WaitForPageAsync(page);
        return browser;
    }

    /// <summary>Taps the page's input of the index; its keyboard popup, cleared, takes the keys and is closed with ДАЛІ.</summary>
    private static async Task TypeInPopupAsync(Browser browser, int index, string keys)
    {
        await browser.TapElementAsync($"document.querySelectorAll('.service-page-content-wrapper .mi-root')[{index}]", "the input", 10);
        await browser.WaitForAsync("!!document.querySelector('.keyboard-popup-content-block .is-active')", "the keyboard popup's input", 10);
        // The popup's input takes the keys once it has taken the keyboard over from the last one.
        await Task.Delay(1000);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(keys);
        await browser.WaitForAsync($"document.querySelector('.keyboard-popup-content-block .mi-ch-typed')?.innerText === '{keys}'", "the keys typed", 10);
        await browser.TapButtonAsync("ДАЛІ", last: true);
    }

    /// <summary>From the validated requisites: the payer's full name confirmed, 100 in notes, to the final page.</summary>
    private static async Task PayAsync(FlowKiosk kiosk, Browser browser, string fullName)
    {
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync(fullName);
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        kiosk.Validator.Insert(100);
        await browser.TapButtonAsync("СПЛАТИТИ 100.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
    }
}
