using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Kiosks;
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
/// A cash collection from the program's start: the payments receiver ready with the validator
/// stand-in (CashCode) and the serial printer stand-in, two notes taken for one payment, then the
/// cassette reconciled with the processing server stand-in, as the service menu's encashment tab
/// runs it (EncashmentContent: the collector's id, name and login, the cassette left in, the
/// receipt printed, the check rendered for the screen once the cassette is closed) and as the
/// server's remote command does (PerformRemoteEncashment, polled by the remote controller).
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class EncashmentRunTests
{
    private const int KioskId = 4732;
    private const int ServiceId = 7;
    private const int CollectorId = 15;

    private sealed class Kiosk : IAsyncDisposable
    {
        public ProcessingStandIn Server;
        public SerialPrinterStandIn Printer;
        public Device Validator;
        public WebApplication App;
        public byte[] Certificate;
        public IClienveldeNix Payment;
        public long CassetteId;

        public T Get<T>() => App.Services.GetRequiredService<T>();

        /// <summary>The last cassette that took notes, as kiosk.db holds it.</summary>
        public async Task<Galdelin.Kiosk.Data.Model.Payments.Cassette> CassetteAsync()
        {
            await using var context = Get<IKioskDbContextFactory>().CreateDbContext();
            return await context.Cassettes.Include(c => c.Bills).AsNoTracking().OrderByDescending(c => c.OpenDate).FirstAsync(c => c.Bills.Any());
        }

        public async ValueTask DisposeAsync()
        {
            if (App != null)
            {
                var accessor = Get<ICertificateAccessor>();
                await App.StopAsync();
                await App.DisposeAsync();
                CertificateStoreCollection.Clear(accessor);
            }
            Validator.Dispose();
            Printer.Dispose();
            if (Server != null)
                await Server.DisposeAsync();
        }
    }

    /// <summary>
    /// The program's start with the validator and the printer in the kiosk's configuration and one
    /// service in the catalogue, then a client's payment of 50 and 100 in cash, which the cassette
    /// the receiver opened at its start holds.
    /// </summary>
    private static async Task<Kiosk> StartWithNotesAsync(string port, bool serverKnowsKiosk, string checkInSeconds = null)
    {
        string root = TestPaths.NewRoot();
        var kiosk = new Kiosk { Printer = new SerialPrinterStandIn(root), Validator = Device.Create("cashcode") };
        try
        {
            await StartAsync(kiosk, root, port, serverKnowsKiosk, checkInSeconds);
            return kiosk;
        }
        catch
        {
            await kiosk.DisposeAsync();
            throw;
        }
    }

    private static async Task StartAsync(Kiosk kiosk, string root, string port, bool serverKnowsKiosk, string checkInSeconds)
    {
        kiosk.Validator.Start(port);
        kiosk.Server = await ProcessingStandIn.StartAsync();
        kiosk.Certificate = CertificateStoreCollection.ImportKiosk(KioskId).RawData;
        if (serverKnowsKiosk)
            (await kiosk.Server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", kiosk.Certificate)).EnsureSuccessStatusCode();
        kiosk.App = Program.BuildApp([.. TestPaths.Args(root, TestPaths.FreeUrl()), $"--ApiOptions:Hosts:0={kiosk.Server.ApiUrl}"]);
        var config = kiosk.Get<IDBSettingsConfig>();
        await config.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, "CashCode");
        await config.AddToKioskConfigSettingsAsync(DeviceType.CashValidator.GetConfigParameter(KioskConfigParameters.DevicePort), port);
        var settings = kiosk.Get<SettingsManager>().Settings;
        settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        settings.PrintersSettings.Printers.Clear();
        settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = kiosk.Printer.Port, CutAfterPrint = true });
        await using (var context = kiosk.Get<IKioskDbContextFactory>().CreateDbContext())
        {
            context.Services.Add(new Service
            {
                Id = ServiceId, Name = "Mobile top-up", EntryPage = Galdelin.Kiosk.Controls.Consts.Pages.BlazorPages.First(), Activated = true, PayMin = 1, PayMax = 5000,
                Currency = new Currency { Id = (int)global::Interfaces.CashValidator.Enums.ValidatorCurrency.UAH, Name = "UAH" },
                ServiceGroup = new ServiceGroup { Id = 1, Name = "Mobile" }, Provider = new Provider { Id = 1, IsActive = true },
                Commissions = [new Commission { PaymentMethod = PaymentMethod.Cash.GetId(), AmountFrom = 0, AmountTo = 100000 }]
            });
            if (checkInSeconds != null)
                context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.PingFrequency), Value = checkInSeconds });
            await context.SaveChangesAsync();
        }
        await kiosk.App.StartAsync();
        var receiver = kiosk.Get<IPaymentsReceiver>();
        await PaymentsStartTests.Until(() => Task.FromResult(receiver.State == PrState.Ready), "the receiver is ready once it has found the validator and the printer", 90);

        var payments = kiosk.Get<IClienveldeNixsContext>();
        Assert.True(await payments.AddAsync(ServiceId, CancellationToken.None));
        kiosk.Payment = payments.CurrentItem;
        kiosk.Payment.Variables.Update("tel_number", "0501234567", VariableType.Property);
        kiosk.Payment.SetRequisitesValidationStatus(true);
        await receiver.BeginReceiveAsync(CancellationToken.None);
        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(100);
        await PaymentsStartTests.Until(() => Task.FromResult(kiosk.Payment.TotalCashSum == 150 && !((Galdelin.Kiosk.Processing.PaymentsReceiver)receiver).IsBillStackingInProgress), "both notes are booked");
        Assert.True(await receiver.CompleteReceiveAsync(CancellationToken.None));
        await PaymentsStartTests.Until(() => Task.FromResult(receiver.State == PrState.Ready), "the receiver is ready again");

        kiosk.CassetteId = (await kiosk.CassetteAsync()).Id;
        Assert.Equal(kiosk.CassetteId, await kiosk.Get<MediatR.IMediator>().Send(new GetLastOpenCassetteId()));
    }

    [Fact]
    public Task Service_menu_encashment_is_refused_while_the_server_refuses_the_payments_then_closes_the_cassette_and_prints_its_receipt() => Task.Run(async () =>
    {
        // The server does not know the kiosk yet: the payment stays undelivered.
        await using var kiosk = await StartWithNotesAsync("/dev/ttyS73", serverKnowsKiosk: false);
        long cassetteId = kiosk.CassetteId;

        // The service menu's collection, as its tab runs it.
        var manager = kiosk.Get<IEncashmentManager>();
        string shownCheck = null;
        Task<EncashResult> Encash() => manager.PerformEncashmentAsync(CollectorId, "Петро", "petro", true, true, false,
            () => shownCheck = manager.GetEncashmentCheckForEmail(cassetteId, CollectorId, "Петро", "petro"), CancellationToken.None);

        // The server refuses the payment the cassette holds: no reconciliation, the cassette stays open.
        var refused = await Encash();
        Assert.False(refused.Result);
        Assert.Equal("Звірка касети неуспішна. Інкасація не може бути проведена. Зверніться до менеджера", refused.Comment);
        Assert.Null((await kiosk.CassetteAsync()).CloseDate);
        Assert.Empty(await kiosk.Server.ReceivedAsync("Cassette/Close"));
        Assert.Null(shownCheck);

        // Once the server knows the kiosk: the payment is delivered, the cassette reconciled and closed.
        (await kiosk.Server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", kiosk.Certificate)).EnsureSuccessStatusCode();
        var done = await Encash();
        Assert.True(done.Result, done.Comment);
        var closed = await kiosk.CassetteAsync();
        Assert.Equal(cassetteId, closed.Id);
        Assert.NotNull(closed.CloseDate);
        Assert.Equal(CollectorId, closed.ClosedById);
        Assert.NotNull(closed.CloseSendDate);
        Assert.Equal(new[] { 50m, 100m }, closed.Bills.Select(b => b.Denomination).Order());
        Assert.Equal(0, await kiosk.Get<MediatR.IMediator>().Send(new GetLastOpenCassetteId())); // the next opens when the validator idles again
        Assert.Equal(kiosk.Payment.PaymentId, (long)Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"))["Id"]);
        var reconciled = Assert.Single(await kiosk.Server.ReceivedAsync("Cassette/Close"));
        Assert.Equal(cassetteId, (long)reconciled["Id"]);
        Assert.Equal(CollectorId, (int)reconciled["RemovedBy"]);

        // The receipt: on the screen, and on the printer (code page 866) with the cassette, the
        // collector and the notes (two, 150 in all).
        Assert.Contains($"Квитанцiя&nbsp;#&nbsp;&nbsp;{cassetteId}", shownCheck);
        await PaymentsStartTests.Until(() => Task.FromResult(Encoding.GetEncoding(866).GetString(kiosk.Printer.Printed()).Contains($"{cassetteId}")), "the receipt is printed");
        string printed = Encoding.GetEncoding(866).GetString(kiosk.Printer.Printed());
        Assert.Contains("Петро (petro)", printed);
        Assert.Matches(@"\s+2\s+150", printed);
    });

    [Fact]
    public Task Remote_encashment_command_closes_the_cassette_and_a_second_one_finds_no_open_cassette() => Task.Run(async () =>
    {
        // A kiosk checking in every 2 s; the server queues two collections for collector 15: the
        // first collects, the second, sent by mistake, finds no open cassette left.
        await using var kiosk = await StartWithNotesAsync("/dev/ttyS74", serverKnowsKiosk: true, checkInSeconds: "2");
        for (int i = 0; i < 2; i++)
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = Galdelin.Kiosk.Processing.CommandTypeExtensions.PerformRemoteEncashment, _args = $"user_id={CollectorId}" })).EnsureSuccessStatusCode();

        JsonArray statuses = [];
        await PaymentsStartTests.Until(async () => (statuses = JsonNode.Parse(await kiosk.Server.Http.GetStringAsync("/stub/commands/status"), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()).Count == 2, "both commands report back", 90);
        Assert.Equal([true, false], statuses.Select(s => (bool)s["ExecutedSuccess"]));
        Assert.Equal("Інкасація не проведена (В БД не знайдено відкриту касету. Інкасація не може бути проведена).", (string)statuses[1]["ErrorMessage"]);

        var closed = await kiosk.CassetteAsync();
        Assert.Equal(kiosk.CassetteId, closed.Id);
        Assert.NotNull(closed.CloseDate);
        Assert.Equal(CollectorId, closed.ClosedById);
        var reconciled = Assert.Single(await kiosk.Server.ReceivedAsync("Cassette/Close"));
        Assert.Equal(kiosk.CassetteId, (long)reconciled["Id"]);
        Assert.Equal(CollectorId, (int)reconciled["RemovedBy"]);
    });
}
