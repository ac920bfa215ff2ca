using System.Net.Http.Json;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The client's confirmation by a push to the bank app of the card, driven in the browser from the
/// program's start: the server's validation of a card top-up asks to confirm the client through the
/// card's bank (use_push_client_identification, for a card marked as read by NFC: nfc_used), the
/// stand-in server "sends" the push and the client answers it in the app.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PushConfirmationFlowTests
{
    private sealed record Push(long PayId, string Bank, string Answer);

    /// <summary>A card top-up whose validation asks for the bank's push: the push page, the push answered in the app.</summary>
    private static async Task<Push> PushAnsweredAsync(FlowKiosk kiosk, Browser browser, string answer, string page = "BankPushIdentification")
    {
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("5500000000000004");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync($"/PhoneNumberVerification/{page}/{page}");
        await browser.WaitForTextAsync("Очікуємо Ваше підтвердження");
        var push = (await kiosk.Server.Http.GetFromJsonAsync<Push[]>("/stub/pushes"))!.Last();
        (await kiosk.Server.Http.PostAsync($"/stub/pushes/{answer}?payId={push.PayId}", null)).EnsureSuccessStatusCode();
        return push;
    }

    private static Task<FlowKiosk> StartAsync(string bank = "privat") => CardFlowTests.StartValidatedOnlineAsync(
        new { need_confirm_client = "1", use_push_client_identification = bank, nfc_used = "1", need_confirm_full_name = "0" });

    [Fact]
    public Task Card_top_up_waits_for_the_bank_app_push_and_goes_on_once_it_is_confirmed() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync();
        await using var browser = await Browser.OpenAsync(kiosk.Url + "/");
        var push = await PushAnsweredAsync(kiosk, browser, "confirm");
        Assert.Equal("privat", push.Bank);
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        await browser.WaitForTextAsync("550000******0004");
    });

    [Fact]
    public Task A_push_rejected_in_the_bank_app_asks_for_another_method() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync();
        await using var browser = await Browser.OpenAsync(kiosk.Url + "/");
        await PushAnsweredAsync(kiosk, browser, "reject");
        await browser.TapButtonAsync("ОБРАТИ ІНШИЙ СПОСІБ", last: true);
        await browser.WaitForPageAsync("/PhoneNumberVerification/PhoneEnter");
    });

    /// <summary>The banks with a page of their own: the push sent through the phone verification route, its answer polled by the page's own poller.</summary>
    [Theory]
    [InlineData("monobank", "MonoPushIdentification")]
    [InlineData("telriren", "TelriRenPushIdentification")]
    [InlineData("vostokbank", "BankVostokPushIdentification")]
    public Task A_push_to_a_bank_with_its_own_page_goes_on_to_the_payment_once_it_is_confirmed(string bank, string page) => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync(bank);
        await using var browser = await Browser.OpenAsync(kiosk.Url + "/");
        Assert.Equal(bank, (await PushAnsweredAsync(kiosk, browser, "confirm", page)).Bank);
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
    });
}
