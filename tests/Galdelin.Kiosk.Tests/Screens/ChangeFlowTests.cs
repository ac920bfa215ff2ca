using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.PaymentScreens;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// A note worth more than the payment can take, on the cash page, from the program's start in
/// headless Chromium (the catalogue's kiosk of <see cref="CatalogueAndCashFlowTests"/>): the
/// change popup holds the note and offers what the kiosk has for the change: the note back (no
/// change service for the payment's number), or the mobile account of a number typed.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ChangeFlowTests
{
    /// <summary>
    /// From the catalogue to service 1's cash page, 50 to pay (52 with the commission, 1 + 2 %),
    /// and a 100 note in: the change popup.
    /// </summary>
    private static async Task<Browser> ToChangePopupAsync(FlowKiosk kiosk)
    {
        // What the window's start runner does: the loaders (the services' parameters, which the
        // popup's search for a change service reads).
        foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
            await loader.LoadAsync();
        Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await CatalogueAndCashFlowTests.ToCashPageAsync(browser);

        var receiver = kiosk.App.Services.GetRequiredService<Galdelin.Kiosk.Common.IPaymentsReceiver>();
        await CatalogueAndCashFlowTests.ReceivingAsync(receiver);
        await browser.TapUntilShownAsync("ВКАЗАТИ ТОЧНУ СУМУ", "ВВЕДІТЬ СУМУ ПОПОВНЕННЯ");
        await browser.TypeAsync("50");
        await browser.WaitForTextAsync("СПЛАТИТИ 52.00 ₴");
        await browser.TapUntilShownAsync("СПЛАТИТИ 52.00 ₴", "ВНЕСІТЬ ГОТІВКУ");
        await CatalogueAndCashFlowTests.ReceivingAsync(receiver);
        kiosk.Validator.Insert(100);
        await browser.WaitForTextAsync("РЕШТА СКЛАДАЄ:");
        return browser;
    }

    [Fact]
    public Task Overpaid_note_opens_the_change_popup_over_the_running_receive_and_the_note_given_back_the_payment_is_paid_in_exact_notes() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync("/dev/ttyS162");
        await using Browser browser = await ToChangePopupAsync(kiosk);

        // The popup holds the note and shows the change, 48; the cash page stays under it and its
        // receive keeps running.
        Assert.Contains("48", (string)await browser.EvalAsync("document.querySelector('.rest-sum').innerText"));
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
        var receiver = kiosk.App.Services.GetRequiredService<Galdelin.Kiosk.Common.IPaymentsReceiver>();
        Assert.Equal(Garvifen.BusinessObjects.PR.PrState.PR_BUSY, receiver.State);

        // The note back, then the exact notes and the pay button: the final page.
        await browser.TapButtonAsync("ПОВЕРНУТИ ОСТАННЮ БАНКНОТУ");
        await browser.WaitForAsync("!document.querySelector('.rest-sum')", "the change popup closed");
        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(2);
        await browser.WaitForAsync("[...document.querySelectorAll('button')].some(b => b.innerText.includes('СПЛАТИТИ 52.00') && !b.disabled)",
            "the pay button, enabled once the notes are booked");
        await browser.TapUntilShownAsync("СПЛАТИТИ 52.00 ₴", "ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");

        await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        var stored = await context.Payments.Include(p => p.Bills).AsNoTracking().SingleAsync();
        Assert.NotNull(stored.CloseDate);
        Assert.Equal(52m, stored.CashAmount);
        Assert.Equal(new[] { 50m, 2m }, stored.Bills.OrderBy(b => b.Id).Select(b => b.Denomination));
    });

    [Fact]
    public Task Change_goes_to_the_mobile_account_of_a_number_whose_operator_the_kiosk_knows_as_a_second_payment() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync("/dev/ttyS163");
        // The back office's change service: service 2 tops up the numbers of codes 067 and 097.
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            context.ServiceParams.AddRange(
                new ServiceParam { Id = 1, ServiceId = 2, Name = "EntryPage", StringValue = "Mobile/Mobile_PhoneEnter" },
                new ServiceParam { Id = 2, ServiceId = 2, Name = "AdditionalServiceSortOrder", NumberValue = 1 },
                new ServiceParam { Id = 3, ServiceId = 2, Name = "Phone" },
                new ServiceParam { Id = 4, ServiceId = 2, ParentId = 3, Name = "Codes", StringValue = "067|097" });
            await context.SaveChangesAsync();
        }
        await using Browser browser = await ToChangePopupAsync(kiosk);

        // The mobile account: a number of no operator the kiosk knows is refused, then one of 067.
        await browser.TapSelectorAsync(".change-btn:has(.mobile-footer-img)");
        await browser.WaitForTextAsync("Зарахування решти на мобільний");
        await browser.TypeAsync("0441234567");
        await browser.WaitForTextAsync("Оператора за цим номером не знайдено");
        await browser.TapAsync("Стерти все");
        await browser.TypeAsync("0671234567");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForPageAsync("/Receive/MultipleServices/Cash");

        // The note stacked, both payments paid: the server has the first for 52 and the change's
        // for 48 to the number, its commission taken from the 48.
        await browser.TapButtonAsync("СПЛАТИТИ 100.00 ₴");
        await browser.WaitForTextAsync("ПЛАТІЖ УСПІШНО ОБРОБЛЕНИЙ");
        await PaymentsStartTests.Until(async () => (await kiosk.Server.ReceivedAsync("Payment/Delivery")).Length == 2, "both payments are delivered", 60);
        var delivered = (await kiosk.Server.ReceivedAsync("Payment/Delivery")).OrderBy(p => (int)p["ServiceID"]).ToArray();
        Assert.Equal([(1, 52m, 52m), (2, 48m, 48m)], delivered.Select(p => ((int)p["ServiceID"], (decimal)p["CashAmount"], (decimal)p["PayAmount"] + (decimal)p["CommAmount"])));
        Assert.Contains("(067) 123 45 67", delivered[1].ToJsonString());
    });
}
