using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.PartialEncashments;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Processing;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.PR;
using Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// A cash collection from the program's start: the kiosk of the cash payment tests (the receiver
/// ready with the CashCode validator stand-in and the serial printer stand-in), a client's 50 and
/// 100 in the cassette the receiver opened, then the cassette reconciled with the processing
/// server stand-in, as the service menu's encashment tab runs it (EncashmentContent: the
/// collector's id, name and login, the cassette left in, the receipt printed, the check rendered
/// for the screen once the cassette is closed) and as the server's remote command does.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class EncashmentRunTests
{
    private const int CollectorId = 15;

    /// <summary>The client's payment of 50 and 100, closed; the id of the cassette holding it.</summary>
    private static async Task<long> PayAsync(FlowKiosk kiosk)
    {
        var payment = await CashPaymentTests.OpenAsync(kiosk);
        kiosk.Validator.Insert(50);
        kiosk.Validator.Insert(100);
        await CashPaymentTests.NotesDoneAsync(kiosk, payment, 150);
        Assert.True(await kiosk.Receiver.CompleteReceiveAsync(CancellationToken.None));
        await PaymentsStartTests.Until(() => Task.FromResult(kiosk.Receiver.State == PrState.Ready), "the receiver is ready again");
        long cassetteId = await kiosk.App.Services.GetRequiredService<IMediator>().Send(new GetLastOpenCassetteId());
        Assert.Equal(new[] { 50m, 100m }, (await CassetteAsync(kiosk, cassetteId)).Bills.Select(b => b.Denomination).Order());
        return cassetteId;
    }

    private static async Task<Galdelin.Kiosk.Data.Model.Payments.Cassette> CassetteAsync(FlowKiosk kiosk, long id)
    {
        await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        return await context.Cassettes.Include(c => c.Bills).AsNoTracking().SingleAsync(c => c.Id == id);
    }

    /// <summary>The cassette closed by the collector in kiosk.db, and reconciled with the server once.</summary>
    private static async Task AssertClosedAsync(FlowKiosk kiosk, long cassetteId)
    {
        var closed = await CassetteAsync(kiosk, cassetteId);
        Assert.NotNull(closed.CloseDate);
        Assert.Equal(CollectorId, closed.ClosedById);
        Assert.NotNull(closed.CloseSendDate);
        // The next cassette opens once the validator idles again: never the closed one.
        Assert.NotEqual(cassetteId, await kiosk.App.Services.GetRequiredService<IMediator>().Send(new GetLastOpenCassetteId()));
        var reconciled = Assert.Single(await kiosk.Server.ReceivedAsync("Cassette/Close"));
        Assert.Equal(cassetteId, (long)reconciled["Id"]);
        Assert.Equal(CollectorId, (int)reconciled["RemovedBy"]);
    }

    [Fact]
    public Task Service_menu_encashment_is_refused_while_the_server_refuses_the_payments_then_closes_the_cassette_and_prints_its_receipt() => Task.Run(async () =>
    {
        // The server does not know the kiosk yet: the payment stays undelivered.
        await using var kiosk = await CashPaymentTests.StartAsync("/dev/ttyS73", null, serverKnowsKiosk: false);
        long cassetteId = await PayAsync(kiosk);
        var manager = kiosk.App.Services.GetRequiredService<IEncashmentManager>();
        string shownCheck = null;
        Task<EncashResult> Encash() => manager.PerformEncashmentAsync(CollectorId, "Петро", "petro", true, true, false,
            () => shownCheck = manager.GetEncashmentCheckForEmail(cassetteId, CollectorId, "Петро", "petro"), CancellationToken.None);

        // The server refuses the payment the cassette holds: no reconciliation, the cassette stays open.
        var refused = await Encash();
        Assert.False(refused.Result);
        Assert.Equal("Звірка касети неуспішна. Інкасація не може бути проведена. Зверніться до менеджера", refused.Comment);
        Assert.Null((await CassetteAsync(kiosk, cassetteId)).CloseDate);
        Assert.Empty(await kiosk.Server.ReceivedAsync("Cassette/Close"));
        Assert.Null(shownCheck);

        // Once the server knows the kiosk: the payment is delivered, the cassette reconciled and closed.
        await kiosk.RegisterCertificateAsync();
        var done = await Encash();
        Assert.True(done.Result, done.Comment);
        Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Delivery"));
        await AssertClosedAsync(kiosk, cassetteId);

        // The receipt: on the screen, and on the printer (code page 866) with the cassette, the
        // collector and the notes (two, 150 in all).
        Assert.Contains($"Квитанцiя&nbsp;#&nbsp;&nbsp;{cassetteId}", shownCheck);
        await PaymentsStartTests.Until(() => Task.FromResult(Encoding.GetEncoding(866).GetString(kiosk.Printer.Printed()).Contains($"#  {cassetteId}")), "the receipt is printed");
        string printed = Encoding.GetEncoding(866).GetString(kiosk.Printer.Printed());
        Assert.Contains("Петро (petro)", printed);
        Assert.Matches(@"\s+2\s+150", printed);
    });

    [Fact]
    public Task Encashment_delivers_a_payout_the_kiosk_kept_once_and_marks_it_sent() => Task.Run(async () =>
    {
        await using var kiosk = await CashPaymentTests.StartAsync("/dev/ttyS79", null, serverKnowsKiosk: true);
        long cassetteId = await PayAsync(kiosk);
        // A payout of 50 closed but not yet delivered to the server.
        var payout = new Galdelin.Kiosk.Data.Model.Payouts.Payout
        {
            ServiceId = 1, PayoutAmount = 50m, DispensedAmount = 50m, TimeOpened = DateTime.Now, TimeClosed = DateTime.Now
        };
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
        {
            context.Payouts.Add(payout);
            await context.SaveChangesAsync();
        }

        var done = await kiosk.App.Services.GetRequiredService<IEncashmentManager>()
            .PerformEncashmentAsync(CollectorId, "Петро", "petro", true, false).WaitAsync(TimeSpan.FromMinutes(2));

        Assert.True(done.Result, done.Comment);
        Assert.Single(await kiosk.Server.ReceivedAsync("Payout/PayoutDelivery/Zip"));
        await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            Assert.NotNull((await context.Payouts.AsNoTracking().SingleAsync(p => p.Id == payout.Id)).TimeSent);
        await AssertClosedAsync(kiosk, cassetteId);
    });

    [Fact]
    public Task Remote_encashment_command_closes_the_cassette_and_a_second_one_finds_no_open_cassette() => Task.Run(async () =>
    {
        await using var kiosk = await CashPaymentTests.StartAsync("/dev/ttyS74", null, serverKnowsKiosk: true);
        long cassetteId = await PayAsync(kiosk);

        // The server queues two collections for collector 15: the first collects, the second, sent
        // by mistake, finds no open cassette left. The kiosk fetches them when told to check in
        // (the service menu's connection check).
        for (int i = 0; i < 2; i++)
            (await kiosk.Server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = CommandTypeExtensions.PerformRemoteEncashment, _args = $"user_id={CollectorId}" })).EnsureSuccessStatusCode();
        JsonArray statuses = [];
        await PaymentsStartTests.Until(async () =>
        {
            kiosk.App.Services.GetRequiredService<IRemoteController>().ForceCommandFetch();
            return (statuses = JsonNode.Parse(await kiosk.Server.Http.GetStringAsync("/stub/commands/status"), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()).Count == 2;
        }, "both commands report back", 90);

        Assert.Equal([true, false], statuses.Select(s => (bool)s["ExecutedSuccess"]));
        Assert.Equal("Інкасація не проведена (В БД не знайдено відкриту касету. Інкасація не може бути проведена).", (string)statuses[1]["ErrorMessage"]);
        await AssertClosedAsync(kiosk, cassetteId);
    });

    /// <summary>A kiosk.db with an open cassette holding a 50 and a 100, and the two repositories a partial collection uses.</summary>
    private static async Task<(ServiceProvider Provider, long CassetteId)> CassetteWithNotesAsync()
    {
        var provider = await ServicesDatabase.BuildAsync(s => s.AddScoped<CassettesRepository>().AddScoped<PartialEncashmentsRepository>());
        await using var context = provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        var cassette = new Cassette { OpenDate = DateTime.Now, Capacity = 1000 };
        context.Cassettes.Add(cassette);
        await context.SaveChangesAsync();
        await AddNoteAsync(provider, cassette.Id, 50);
        await AddNoteAsync(provider, cassette.Id, 100);
        return (provider, cassette.Id);
    }

    private static async Task AddNoteAsync(ServiceProvider provider, long cassetteId, decimal denomination)
    {
        await using var context = provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        context.Bills.Add(new Bill { CassetteId = cassetteId, PaymentId = 1, CurrencyId = 980, Denomination = denomination, TimeStacked = DateTime.Now });
        await context.SaveChangesAsync();
    }

    [Fact]
    public async Task A_second_partial_collection_of_the_open_cassette_takes_only_the_notes_put_in_since_the_first()
    {
        var (provider, cassetteId) = await CassetteWithNotesAsync();
        await using var _ = provider;
        var partial = provider.GetRequiredService<PartialEncashmentsRepository>();

        await partial.ToCarryOutPartialEncashment(CollectorId, DateTime.Now);
        await AddNoteAsync(provider, cassetteId, 200);
        await partial.ToCarryOutPartialEncashment(CollectorId, DateTime.Now);

        // The second collection's report holds the 200 alone; the first keeps its 50 and 100.
        var report = Assert.Single(await provider.GetRequiredService<CassettesRepository>().GetLastCassetteBillsInfoAsync(cassetteId));
        Assert.Equal((200m, 1), (report.Denomination, report.BillsCount));
        await using var context = provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        long first = await context.PartialEncashments.Where(p => p.CassId == cassetteId).MinAsync(p => p.Id);
        Assert.Equal(new[] { 50m, 100m }, await context.Bills.Where(b => b.PartialEncashmentId == first).Select(b => b.Denomination).OrderBy(d => d).ToListAsync());
    }

    [Fact]
    public async Task A_partial_collection_after_one_already_sent_is_counted_for_sending()
    {
        var (provider, cassetteId) = await CassetteWithNotesAsync();
        await using var _ = provider;
        var partial = provider.GetRequiredService<PartialEncashmentsRepository>();
        var cassettes = provider.GetRequiredService<CassettesRepository>();

        await partial.ToCarryOutPartialEncashment(CollectorId, DateTime.Now);
        Assert.Equal(1, await cassettes.GetReadyToSendCountAsync(false, true, CancellationToken.None));
        await cassettes.MarkClosedAsSendAsync(cassetteId, CancellationToken.None);
        Assert.Equal(0, await cassettes.GetReadyToSendCountAsync(false, true, CancellationToken.None));

        // The encashment sender goes by this count: the second collection must be sent too.
        await partial.ToCarryOutPartialEncashment(CollectorId, DateTime.Now);
        Assert.Equal(1, await cassettes.GetReadyToSendCountAsync(false, true, CancellationToken.None));
        Assert.Equal(cassetteId, (await cassettes.GetClosedReadyToSendAsync(CancellationToken.None)).Id);
    }
}
