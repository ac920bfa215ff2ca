using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The refund of a payment, driven in the browser: the payment found on the payment information
/// page, its refund confirmed by the code the processing server (the stand-in) sends by SMS to the
/// phone the payer gives, on the kiosk that CardFlowTests sets up.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class RefundFlowTests
{
    private sealed record Sms(string Phone, string Code);

    [Fact]
    public Task A_found_payment_is_refunded_with_the_sms_code_and_a_wrong_code_is_refused() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            // The back office's masks of the payer's phone and of a code (properties every kiosk gets).
            context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.PhoneNumberVeificationMask), Value = "+38 (000) 000 00 00" });
            context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.CreditCardCompleteMask), Value = @"^\d{6}$" });
            await context.SaveChangesAsync();
        }
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        string payId = await CardFlowTests.PaidCardTopUpAsync(kiosk, browser);

        await browser.TapButtonAsync("ГОЛОВНЕ МЕНЮ");
        await browser.TapAsync("ПОШУК ПЛАТЕЖУ");
        await browser.WaitForPageAsync("/InfoPages/PaymentInfo");
        await browser.PressKeysAsync(payId);
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Summary/PaymentSummary");

        // The refund asked for, the payer's phone given: the server sends a code to it.
        async Task<string> AskForRefundAsync(int sent)
        {
            await browser.WaitForAsync("!document.querySelector('.popup-container')", "no popup", 30);
            // Tapped again until its popup shows: the page closes what is open once it has loaded.
            for (int i = 0; i < 30 && (bool)await browser.EvalAsync("!document.querySelector('.popup-container')"); i++, await Task.Delay(1000))
                await browser.TapButtonAsync("ВІДКЛИКАТИ ПЛАТІЖНУ ІНСТРУКЦІЮ");
            await browser.TapAsync("ТАК");
            await browser.WaitForTextAsync("Введіть номер телефону:");
            await browser.TapAsync("Стерти все");
            await browser.PressKeysAsync("0501234567");
            await browser.TapButtonAsync("ДАЛІ", last: true);
            await browser.WaitForTextAsync("Введіть код з смс:");
            var sms = await kiosk.Server.Http.GetFromJsonAsync<Sms[]>("/stub/sms");
            Assert.Equal(sent, sms!.Length);
            Assert.Equal("+38 (050) 123 45 67", sms[^1].Phone);
            return sms[^1].Code;
        }

        // A wrong code: the server's refusal is shown, and the refund is asked for again.
        string code = await AskForRefundAsync(1);
        await browser.PressKeysAsync(code[..^1] + (code[^1] == '9' ? '0' : (char)(code[^1] + 1)));
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForTextAsync("Невірний код підтвердження");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForPageAsync("/Summary/PaymentSummary");

        code = await AskForRefundAsync(2);
        await browser.PressKeysAsync(code);
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForPageAsync("/InfoPages/Refund/RefundSummary");
        await browser.WaitForTextAsync("ПЛАТІЖНУ ОПЕРАЦІЮ АНУЛЬОВАНО");
    });
}
