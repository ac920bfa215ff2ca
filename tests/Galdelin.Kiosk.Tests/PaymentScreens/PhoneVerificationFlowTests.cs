using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The client's phone confirmation, driven in the browser from the program's start: the server's
/// validation of a card top-up asks to confirm the client (need_confirm_client=1), so the kiosk asks
/// for the payer's phone; the stand-in server gives a code the way the kiosk or the payer chose (SMS,
/// Telegram, a call to the payer, the payer's call) and checks the one typed.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PhoneVerificationFlowTests
{
    private const string Phone = "+38 (050) 123 45 67";

    private sealed record Sent(string Phone, string Code, string Way, string From);

    [Fact]
    public Task Card_top_up_asks_for_the_phone_refuses_a_wrong_sms_code_and_goes_on_with_the_right_one() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: false);
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/SmsConfirmAfterCallCallingNumber", "sms");
    });

    [Fact]
    public Task A_call_to_the_payer_is_confirmed_by_the_last_digits_of_the_calling_number() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: true);
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await browser.TapAsync("Виклик на мобільний");
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/EnterLastDigitsOfCallingNumber", "call");
    });

    [Fact]
    public Task The_payer_calling_the_server_is_confirmed_by_the_code_it_says() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: true);
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await browser.TapAsync("Подзвонити самостійно");
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/CallYourselfEnterCode", "dictated");
    });

    [Fact]
    public Task A_voice_call_to_the_payer_is_confirmed_by_the_code_it_says_once_typed() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: true);
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/phones", new { Phone, Voice = true })).EnsureSuccessStatusCode();
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await browser.TapAsync("Виклик на мобільний");
        // The voice call's page takes the code once its 4 digits are in, without ДАЛІ.
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/IvrCodeEnter", "voice", next: false);
    });

    [Fact]
    public Task A_payer_with_telegram_is_confirmed_by_the_code_sent_there() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: false);
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/phones", new { Phone, Telegram = true })).EnsureSuccessStatusCode();
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/MessengerSmsConfirmAfterCall", "telegram");
    });

    [Fact]
    public Task A_payer_without_telegram_gets_the_bots_qr_and_once_linked_is_confirmed_by_the_code_sent_there() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(chooseMethod: true);
        await using Browser browser = await PhoneEnterAsync(kiosk);
        await browser.TapAsync("Відправити код в Telegram");
        // Refused: the server knows no Telegram of the phone and sends its bot's link, which the kiosk shows as a QR.
        await browser.WaitForTextAsync("СКАНУЙТЕ QR-КОД");
        Assert.Empty(await kiosk.Server.Http.GetFromJsonAsync<Sent[]>("/stub/sms"));
        // The payer opens the bot by the QR; the QR popup's poller then sees the code sent by Telegram.
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/phones", new { Phone, Telegram = true })).EnsureSuccessStatusCode();
        await ConfirmAsync(kiosk, browser, "/PhoneNumberVerification/MessengerSmsConfirmAfterCall", "telegram");
    });

    /// <summary>
    /// A card kiosk whose server asks to confirm the client: the kiosk first tries Telegram, or, with
    /// that off in the back office, opens its choose-method popup.
    /// </summary>
    private static Task<FlowKiosk> StartAsync(bool chooseMethod)
    {
        // The back office's intervals of the code page's message poller and the QR's poller (properties every kiosk gets).
        var properties = new List<KioskProperty>
        {
            new() { Key = nameof(KioskPropertyKeys.MessagePollerTimeout), Value = "30" },
            new() { Key = nameof(KioskPropertyKeys.TelegramIdentificationCheckInterval), Value = "1" },
        };
        if (chooseMethod)
            properties.Add(new() { Key = nameof(KioskPropertyKeys.TrySendTelegramCode), Value = "0" });
        // The back office's answer to the card number's validation asks the kiosk to confirm the client.
        return CardFlowTests.StartValidatedOnlineAsync(new { need_confirm_client = "1" }, [.. properties]);
    }

    /// <summary>Walks a card top-up to the payer's phone and sends it.</summary>
    private static async Task<Browser> PhoneEnterAsync(FlowKiosk kiosk)
    {
        Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/PhoneNumberVerification/PhoneEnter");
        await browser.PressKeysAsync("0501234567");
        await browser.TapButtonAsync("ДАЛІ");
        return browser;
    }

    /// <summary>
    /// On the code page, a wrong code is refused (the server's wrong-code answer, error_code 1000005,
    /// opens the kiosk's wrong-code popup); the right one confirms the client, and the flow goes on to
    /// the payer's full name, then to the payment.
    /// </summary>
    private static async Task ConfirmAsync(FlowKiosk kiosk, Browser browser, string page, string way, bool next = true)
    {
        await browser.WaitForPageAsync(page);
        var sent = Assert.Single(await kiosk.Server.Http.GetFromJsonAsync<Sent[]>("/stub/sms"));
        Assert.Equal((Phone, way), (sent.Phone, sent.Way));
        // A call's code is the last 4 digits of the number that called.
        string code = way == "call" ? sent.From[^4..] : sent.Code;

        await browser.PressKeysAsync(((int.Parse(code) + 1) % 10000).ToString("D4"));
        if (next)
            await browser.TapButtonAsync("ДАЛІ");
        await browser.TapAsync("ВВЕСТИ ЩЕ РАЗ");
        await browser.WaitForPageAsync(page);
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(code);
        if (next)
            await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        await browser.WaitForTextAsync("411111******1111");
    }
}
