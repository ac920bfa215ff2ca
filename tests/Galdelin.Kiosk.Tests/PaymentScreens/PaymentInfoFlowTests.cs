using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The payment information page ("ПОШУК ПЛАТЕЖУ" on the start screen), driven in the browser: the
/// kiosk looks the number up on the processing server (the stand-in, which keeps the payments the
/// kiosk delivers), on the kiosk that CardFlowTests sets up.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PaymentInfoFlowTests
{
    [Fact]
    public Task A_delivered_payment_is_found_by_its_number_and_an_unknown_number_is_not() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        string payId = await CardFlowTests.PaidCardTopUpAsync(kiosk, browser);

        // A number the server does not know: the kiosk's message 2449 (its text comes with the
        // server's translations) and the page stays.
        await browser.TapButtonAsync("ГОЛОВНЕ МЕНЮ");
        await browser.TapAsync("ПОШУК ПЛАТЕЖУ");
        await browser.WaitForPageAsync("/InfoPages/PaymentInfo");
        await browser.PressKeysAsync("123456789");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForTextAsync("2449");
        await browser.WaitForPageAsync("/InfoPages/PaymentInfo");

        // The number of the payment delivered: its final page again, with the server's receipt
        // of its sums.
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(payId);
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Summary/PaymentSummary");
        await browser.WaitForTextAsync($"Payment {payId}");
        await browser.WaitForTextAsync("Cash: 100.0\nPaid: 97.0\nCommission: 3.0");
    });
}
