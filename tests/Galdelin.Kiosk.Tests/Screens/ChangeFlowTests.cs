using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Screens3;
using Galdelin.Kiosk.Tests.ScreensII;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// A note worth more than the payment can take, on the cash page, from the program's start in
/// headless Chromium (the catalogue's kiosk of <see cref="CatalogueAndCashFlowTests"/>): the
/// change popup holds the note and offers what the kiosk has for the change (here no mobile
/// service for the number, so the note back).
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ChangeFlowTests
{
    [Fact]
    public Task Overpaid_note_opens_the_change_popup_over_the_running_receive_and_the_note_given_back_the_payment_is_paid_in_exact_notes() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync("/dev/ttyS162");
        // What the window's start runner does: the loaders (the services' parameters, which the
        // popup's search for a change service reads).
        foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
            await loader.LoadAsync();
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await CatalogueAndCashFlowTests.ToCashPageAsync(browser);

        // The exact amount: 50, so 52 to pay with the commission (1 + 2 %).
        var receiver = kiosk.App.Services.GetRequiredService<Galdelin.Kiosk.Common.IPaymentsReceiver>();
        await CatalogueAndCashFlowTests.ReceivingAsync(receiver);
        await browser.TapUntilShownAsync("ВКАЗАТИ ТОЧНУ СУМУ", "ВВЕДІТЬ СУМУ ПОПОВНЕННЯ");
        await browser.TypeAsync("50");
        await browser.WaitForTextAsync("СПЛАТИТИ 52.00 ₴");
        await browser.TapUntilShownAsync("СПЛАТИТИ 52.00 ₴", "ВНЕСІТЬ ГОТІВКУ");
        await CatalogueAndCashFlowTests.ReceivingAsync(receiver);

        // A 100 note: the popup holds it and shows the change, 48; the cash page stays under it
        // and its receive keeps running.
        kiosk.Validator.Insert(100);
        await browser.WaitForTextAsync("РЕШТА СКЛАДАЄ:");
        Assert.Contains("48", (string)await browser.EvalAsync("document.querySelector('.rest-sum').innerText"));
        await browser.WaitForPageAsync("/Receive/OneService/Cash");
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
}
