using System.Net.Http.Json;
using System.Text;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Printers;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Printers;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Printers.Enum;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;
using ValidatorDevice;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// A cash collection from the program's start, as the service menu's encashment tab runs it
/// (EncashmentContent: the collector's id, name and login, the cassette left in, the receipt
/// printed, the check rendered for the screen once the cassette is closed): the payments receiver
/// ready with the validator stand-in (CashCode) and the serial printer stand-in, two notes taken
/// for one payment, then the cassette reconciled with the processing server stand-in.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class EncashmentRunTests
{
    private const int KioskId = 4732;
    private const int ServiceId = 7;
    private const int CollectorId = 15;

    [Fact]
    public Task Service_menu_encashment_is_refused_while_the_server_refuses_the_payments_then_closes_the_cassette_and_prints_its_receipt() => Task.Run(async () =>
    {
        string root = TestPaths.NewRoot();
        using var printer = new SerialPrinterStandIn(root);
        using var validator = Device.Create("cashcode");
        validator.Start("/dev/ttyS73");
        await using var server = await ProcessingStandIn.StartAsync();
        byte[] certificate = CertificateStoreCollection.ImportKiosk(KioskId).RawData;
        var kiosk = Program.BuildApp([.. TestPaths.Args(root, TestPaths.FreeUrl()), $"--ApiOptions:Hosts:0={server.ApiUrl}"]);
        var accessor = kiosk.Services.GetRequiredService<ICertificateAccessor>();
        try
        {
            var config = kiosk.Services.GetRequiredService<IDBSettingsConfig>();
            await config.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, "CashCode");
            await config.AddToKioskConfigSettingsAsync(DeviceType.CashValidator.GetConfigParameter(KioskConfigParameters.DevicePort), "/dev/ttyS73");
            var settings = kiosk.Services.GetRequiredService<SettingsManager>().Settings;
            settings.ValidatorSettings.AllowWorkWithOutValidator = false;
            settings.PrintersSettings.Printers.Clear();
            settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = printer.Port, CutAfterPrint = true });
            var factory = kiosk.Services.GetRequiredService<IKioskDbContextFactory>();
            await using (var context = factory.CreateDbContext())
            {
                context.Services.Add(new Service
                {
                    Id = ServiceId, Name = "Mobile top-up", EntryPage = Galdelin.Kiosk.Controls.Consts.Pages.BlazorPages.First(), Activated = true, PayMin = 1, PayMax = 5000,
                    Currency = new Currency { Id = (int)global::Interfaces.CashValidator.Enums.ValidatorCurrency.UAH, Name = "UAH" },
                    ServiceGroup = new ServiceGroup { Id = 1, Name = "Mobile" }, Provider = new Provider { Id = 1, IsActive = true },
                    Commissions = [new Commission { PaymentMethod = PaymentMethod.Cash.GetId(), AmountFrom = 0, AmountTo = 100000 }]
                });
                await context.SaveChangesAsync();
            }
            await kiosk.StartAsync();
            var receiver = kiosk.Services.GetRequiredService<IPaymentsReceiver>();
            await PaymentsStartTests.Until(() => Task.FromResult(receiver.State == PrState.Ready), "the receiver is ready once it has found the validator and the printer", 90);

            // A client pays 50 and 100 for the service; the server does not know the kiosk yet, so
            // the payment stays undelivered.
            var payments = kiosk.Services.GetRequiredService<IClienveldeNixsContext>();
            Assert.True(await payments.AddAsync(ServiceId, CancellationToken.None));
            IClienveldeNix payment = payments.CurrentItem;
            payment.Variables.Update("tel_number", "0501234567", VariableType.Property);
            payment.SetRequisitesValidationStatus(true);
            await receiver.BeginReceiveAsync(CancellationToken.None);
            validator.Insert(50);
            validator.Insert(100);
            await PaymentsStartTests.Until(() => Task.FromResult(payment.TotalCashSum == 150 && !((Galdelin.Kiosk.Processing.PaymentsReceiver)receiver).IsBillStackingInProgress), "both notes are booked");
            Assert.True(await receiver.CompleteReceiveAsync(CancellationToken.None));
            await PaymentsStartTests.Until(() => Task.FromResult(receiver.State == PrState.Ready), "the receiver is ready again");

            async Task<Galdelin.Kiosk.Data.Model.Payments.Cassette> CassetteAsync()
            {
                await using var context = factory.CreateDbContext();
                return await context.Cassettes.Include(c => c.Bills).AsNoTracking().OrderByDescending(c => c.OpenDate).FirstAsync(c => c.Bills.Any());
            }
            // The cassette the receiver opened at its start holds the two notes.
            var mediator = kiosk.Services.GetRequiredService<MediatR.IMediator>();
            long cassetteId = (await CassetteAsync()).Id;
            Assert.Equal(cassetteId, await mediator.Send(new GetLastOpenCassetteId()));

            // The service menu's collection, as its tab runs it.
            var manager = kiosk.Services.GetRequiredService<IEncashmentManager>();
            string shownCheck = null;
            Task<EncashResult> Encash() => manager.PerformEncashmentAsync(CollectorId, "Петро", "petro", true, true, false,
                () => shownCheck = manager.GetEncashmentCheckForEmail(cassetteId, CollectorId, "Петро", "petro"), CancellationToken.None);

            // The server refuses the payment the cassette holds: no reconciliation, the cassette stays open.
            var refused = await Encash();
            Assert.False(refused.Result);
            Assert.Equal("Звірка касети неуспішна. Інкасація не може бути проведена. Зверніться до менеджера", refused.Comment);
            Assert.Null((await CassetteAsync()).CloseDate);
            Assert.Empty(await server.ReceivedAsync("Cassette/Close"));
            Assert.Null(shownCheck);

            // Once the server knows the kiosk: the payment is delivered, the cassette reconciled and closed.
            (await server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", certificate)).EnsureSuccessStatusCode();
            var done = await Encash();
            Assert.True(done.Result, done.Comment);
            var closed = await CassetteAsync();
            Assert.Equal(cassetteId, closed.Id);
            Assert.NotNull(closed.CloseDate);
            Assert.Equal(CollectorId, closed.ClosedById);
            Assert.NotNull(closed.CloseSendDate);
            Assert.Equal(new[] { 50m, 100m }, closed.Bills.Select(b => b.Denomination).Order());
            Assert.Equal(0, await mediator.Send(new GetLastOpenCassetteId())); // the next opens when the validator idles again
            Assert.Equal(payment.PaymentId, (long)Assert.Single(await server.ReceivedAsync("Payment/Delivery"))["Id"]);
            var reconciled = Assert.Single(await server.ReceivedAsync("Cassette/Close"));
            Assert.Equal(cassetteId, (long)reconciled["Id"]);
            Assert.Equal(CollectorId, (int)reconciled["RemovedBy"]);

            // The receipt: on the screen, and on the printer (code page 866) with the cassette, the
            // collector and the notes (two, 150 in all).
            Assert.Contains($"Квитанцiя&nbsp;#&nbsp;&nbsp;{cassetteId}", shownCheck);
            await PaymentsStartTests.Until(() => Task.FromResult(Encoding.GetEncoding(866).GetString(printer.Printed()).Contains($"{cassetteId}")), "the receipt is printed");
            string printed = Encoding.GetEncoding(866).GetString(printer.Printed());
            Assert.Contains("Петро (petro)", printed);
            Assert.Matches(@"\s+2\s+150", printed);
        }
        finally
        {
            await kiosk.StopAsync();
            await kiosk.DisposeAsync();
            CertificateStoreCollection.Clear(accessor);
        }
    });
}
