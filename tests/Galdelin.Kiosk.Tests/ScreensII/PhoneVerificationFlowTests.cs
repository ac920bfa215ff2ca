using System.Net.Http.Json;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Screens3;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.ScreensII;

/// <summary>
/// The client's phone confirmation by SMS code, driven in the browser from the program's start: the
/// server's validation of a card top-up asks to confirm the client (need_confirm_client=1), so the
/// kiosk asks for the payer's phone; the stand-in server sends a code and checks the one typed.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PhoneVerificationFlowTests
{
    private sealed record Sms(string Phone, string Code);

    [Fact]
    public Task Card_top_up_asks_for_the_phone_refuses_a_wrong_sms_code_and_goes_on_with_the_right_one() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartAsync(nfc: false);
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            (await context.Services.FindAsync(1))!.OnlineValidation = true;
            // The back office's interval of the code page's message poller (a property every kiosk gets).
            context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.MessagePollerTimeout), Value = "30" });
            await context.SaveChangesAsync();
        }
        await kiosk.App.Services.GetRequiredService<global::Interfaces.IServiceDictionary>().LoadAsync();
        // The back office's answer to the card number's validation asks the kiosk to confirm the client.
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts", new { ServiceID = 1, Props = new { }, Vars = new { need_confirm_client = "1" } })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");

        await browser.WaitForPageAsync("/PhoneNumberVerification/PhoneEnter");
        await browser.PressKeysAsync("0501234567");
        await browser.TapButtonAsync("ДАЛІ");
        await browser.WaitForPageAsync("/PhoneNumberVerification/SmsConfirmAfterCallCallingNumber");
        var sms = Assert.Single(await kiosk.Server.Http.GetFromJsonAsync<Sms[]>("/stub/sms"));
        Assert.Equal("+38 (050) 123 45 67", sms.Phone);

        string wrong = ((int.Parse(sms.Code) + 1) % 10000).ToString("D4");
        await browser.PressKeysAsync(wrong);
        await browser.TapButtonAsync("ДАЛІ");
        // Refused: the server's wrong-code answer (error_code 1000005) opens the kiosk's wrong-code popup.
        await browser.TapAsync("ВВЕСТИ ЩЕ РАЗ");
        await browser.WaitForPageAsync("/PhoneNumberVerification/SmsConfirmAfterCallCallingNumber");
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync(sms.Code);
        await browser.TapButtonAsync("ДАЛІ");
        // Confirmed: the flow goes on to the payer's full name, then to the payment.
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
        await browser.PressKeysAsync("шевченко тарас");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        await browser.WaitForTextAsync("411111******1111");
    });
}
