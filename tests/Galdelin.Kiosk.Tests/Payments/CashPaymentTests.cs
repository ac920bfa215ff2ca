using System.Text;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Requests;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.PR;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// A cash payment from the program's start, as the cash page drives it: the payments receiver finds
/// the validator stand-in (CashCode, on a pseudo-terminal) and the serial printer stand-in from the
/// kiosk's configuration, a payment for a service of kiosk.db is opened, the notes the stand-in
/// takes are counted, the payment is closed and stored, delivered to the processing server
/// stand-in and the receipt the server makes kept for the final page. Each test runs on a pool
/// thread, since the drivers and printers take the synchronization context they are made on.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CashPaymentTests
{
    private const int KioskId = 4722;
    private const int ServiceId = 7;

    /// <summary>
    /// The flow tests' kiosk with one service (its limits, a cash commission of 1 + 2 %) in the
    /// catalogue.
    /// </summary>
    internal static Task<FlowKiosk> StartAsync(string port, int? minFirstBill, bool serverKnowsKiosk) =>
        FlowKiosk.StartAsync(KioskId, port, async kiosk =>
        {
            await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
            context.Services.Add(new Service
            {
                Id = ServiceId, Name = "Mobile top-up", EntryPage = Galdelin.Kiosk.Controls.Consts.Pages.BlazorPages.First(),
                Currency = new Currency { Id = (int)global::Interfaces.CashValidator.Enums.ValidatorCurrency.UAH, Name = "UAH" },
                ServiceGroup = new ServiceGroup { Id = 1, Name = "Mobile" }, Provider = new Provider { Id = 1, IsActive = true },
                Activated = true, PayMin = 1, PayMax = 5000, MinFirstBill = minFirstBill,
                Commissions = [new Commission { ServerCommId = 71, PaymentMethod = PaymentMethod.Cash.GetId(), AmountFrom = 0, AmountTo = 100000, Sum = 1, Rate = 0.02m }]
            });
            await context.SaveChangesAsync();
        }, serverKnowsKiosk);

    /// <summary>What the cash page does: the chosen service's payment with its details, then intake.</summary>
    internal static async Task<IClienveldeNix> OpenAsync(FlowKiosk kiosk)
    {
        var payments = kiosk.App.Services.GetRequiredService<IClienveldeNixsContext>();
        Assert.True(await payments.AddAsync(ServiceId, CancellationToken.None));
        IClienveldeNix payment = payments.CurrentItem;
        payment.Variables.Update("tel_number", "0501234567", VariableType.Property);
        payment.SetRequisitesValidationStatus(true);
        await kiosk.Receiver.BeginReceiveAsync(CancellationToken.None);
        Assert.Equal(PrState.PR_BUSY, kiosk.Receiver.State);
        return payment;
    }

    /// <summary>
    /// A note's money is counted before the payment it opens is stored and marked opened, and a
    /// close takes only opened payments: the close waits until the receiver has done with the notes.
    /// </summary>
    internal static Task NotesDoneAsync(FlowKiosk kiosk, IClienveldeNix payment, decimal total) =>
        PaymentsStartTests.Until(() => Task.FromResult(payment.TotalCashSum == total && !((Galdelin.Kiosk.Processing.PaymentsReceiver)kiosk.Receiver).IsBillStackingInProgress), $"the notes ({total}) are counted and booked");

    [Fact]
    public Task Cash_payment_is_counted_closed_stored_and_delivered_with_the_servers_receipt() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync("/dev/ttyS81", null, serverKnowsKiosk: true);
        IClienveldeNix payment = await OpenAsync(kiosk);

        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(100);
        await NotesDoneAsync(kiosk, payment, 150);
        Assert.True(await kiosk.Receiver.CompleteReceiveAsync(CancellationToken.None));

        // A paid payment closes without an error status.
        var stored = await kiosk.StoredAsync(payment.PaymentId);
        Assert.NotNull(stored.CloseDate);
        Assert.Null(stored.Status);
        Assert.Equal(150m, stored.CashAmount);
        Assert.Equal(4m, stored.CommAmount); // 1 + 2 % of the 146 paid on
        Assert.Equal(146m, stored.PayAmount);
        Assert.Equal(new[] { 50m, 100m }, stored.Bills.OrderBy(b => b.Id).Select(b => b.Denomination));
        Assert.NotNull(stored.SendDate);
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        Assert.Equal(payment.PaymentId, (long)delivered["Id"]);
        Assert.Equal(71, (int)delivered["CommId"]); // the back office's id of the commission taken

        // The receipt the server made, kept for the final page, which prints it.
        Assert.Contains($"Payment {payment.PaymentId}", payment.Receipt?.Receipt);
        Assert.Contains("Cash: 150", payment.Receipt.Receipt);
        await kiosk.Receiver.PrintChecksAsync([payment.Receipt.Receipt], CancellationToken.None);
        await PaymentsStartTests.Until(() => Task.FromResult(Encoding.ASCII.GetString(kiosk.Printer.Printed()).Contains($"Payment {payment.PaymentId}")), "the receipt is printed on the serial printer");
        Assert.Contains("Cash: 150", Encoding.ASCII.GetString(kiosk.Printer.Printed()));
    });

    [Fact]
    public Task Validator_search_with_no_stored_validator_type_finds_the_validator_and_stores_its_type() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync("/dev/ttyS88", null, serverKnowsKiosk: true);
        var config = kiosk.App.Services.GetRequiredService<IDBSettingsConfig>();

        // A kiosk with no validator type stored, searched again as the service menu and the
        // server's validator command do: the receiver looks for every kind on the stored port.
        await config.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, string.Empty);
        kiosk.Receiver.Validator.Close();
        await Task.Delay(1000);
        await kiosk.Receiver.InitializeValidator();

        Assert.Equal(global::Interfaces.CashValidator.Enums.Validators.CashCode, kiosk.Receiver.Validator?.ValidatorType);
        Assert.Equal("CashCode", await config.GetConfigValueAsync(KioskConfigParameters.DeviceName));
    });

    [Fact]
    public Task First_note_under_the_services_minimum_is_returned_and_a_refused_upload_is_sent_again_by_the_payments_sender() => Task.Run(async () =>
    {
        await using var kiosk = await StartAsync("/dev/ttyS82", 20, serverKnowsKiosk: false);
        IClienveldeNix payment = await OpenAsync(kiosk);

        // The service takes a first note of 20 or more: a 10 goes back, the page is told.
        var incorrect = new TaskCompletionSource<int>();
        ((Galdelin.Kiosk.Processing.PaymentsReceiver)kiosk.Receiver).FirstBillIncorrect += (_, e) => incorrect.TrySetResult(e.Nominal);
        kiosk.Validator.Insert(10);
        Assert.Equal(20, await incorrect.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        kiosk.Validator.Insert(50);
        await NotesDoneAsync(kiosk, payment, 50);
        Assert.Equal(new[] { 50 }, kiosk.Validator.Stacked);
        Assert.True(await kiosk.Receiver.CompleteReceiveAsync(CancellationToken.None));

        // The server refuses the kiosk it does not know: the payment stays stored, unsent.
        var stored = await kiosk.StoredAsync(payment.PaymentId);
        Assert.NotNull(stored.CloseDate);
        Assert.Equal(50m, stored.CashAmount);
        Assert.Null(stored.SendDate);
        Assert.Null(payment.Receipt);

        var mediator = kiosk.App.Services.GetRequiredService<MediatR.IMediator>();
        // Once the server knows it, the payments sender delivers it when asked again; the sender
        // counts a payment as undelivered from a minute after its close.
        await kiosk.RegisterCertificateAsync();
        await PaymentsStartTests.Until(async () =>
        {
            await mediator.Send(new DeliverUndeliveredPayments());
            return (await kiosk.StoredAsync(payment.PaymentId)).SendDate != null;
        }, "the payments sender delivers it", 90);
        var delivered = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        Assert.Equal(payment.PaymentId, (long)delivered["Id"]);
        Assert.Equal(50m, (decimal)delivered["CashAmount"]);
    });
}
