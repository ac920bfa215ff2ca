/*
 * Checks the program's AutoMapper setup, which turns stored payment records into the server's
 * business objects. A cassette's totals are worked out from its bills as denomination times
 * BillsCount. Its bills, their currency and its move history carry over. A payout's bills carry
 * the payout's id and their cassette's. Each test takes the mapper from Bootstrap.AddMappers on an
 * empty service collection, so no other registration takes part.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Model = Galdelin.Kiosk.Data.Model;

namespace Galdelin.Kiosk.Tests.Models;

/// <summary>
/// The data mapper as the program's start registers it (Program.BuildApp calls AddMappers); the
/// mapping tests build it from that registration alone.
/// </summary>
public class MappingTests
{
    /// <summary>
    /// A new provider on each call, so every test gets its own mapper.
    /// </summary>
    private static IMapper ProgramMapper() =>
        Galdelin.Kiosk.Modules.StartTasks.Bootstrap.AddMappers(new ServiceCollection())
            .BuildServiceProvider().GetRequiredService<IMapper>();

    [Fact]
    public void A_stored_cassette_goes_to_the_server_with_its_sums_bills_and_moves()
    {
        var currency = new Model.Payments.Currency { Id = 980, Name = "Hryvnia", ShortName = "UAH" };
        // Each bill here counts once, so the cassette's Amount is 100 + 100 + 500 = 700 and its
        // payout sum is 50 + 20 = 70.
        Model.Payments.Bill Bill(int id, decimal denomination) =>
            new() { Id = id, Denomination = denomination, BillsCount = 1, Currency = currency, Type = BillType.Paper, CassetteId = 7 };
        var cassette = new Model.Payments.Cassette
        {
            Id = 7,
            OpenDate = new DateTime(2025, 1, 2),
            Capacity = 1000,
            Bills = [Bill(1, 100), Bill(2, 100), Bill(3, 500)],
            PayoutBills = [Bill(4, 50), Bill(5, 20)],
            BillMoveHistory = [new() { Id = 11, CassId = 7, Denomination = 50, Count = 3, MoveTypeId = BillMoveType.MoveToStackerFromPayout }],
        };

        var sent = ProgramMapper().Map<Garvifen.BusinessObjects.Cassette>(cassette);

        Assert.Equal(7, sent.CassetteID);
        Assert.Equal(700m, sent.Amount);
        Assert.Equal(70m, sent.PayoutBillsSum);
        Assert.Equal([100m, 100m, 500m], sent.BillsInfos.Select(b => b.Denomination));
        Assert.Equal("UAH", sent.BillsInfos[0].Currency.CurrencyShortName);
        var move = Assert.Single(sent.BillMoveHistory);
        // The move's Id arrives as a long in PayoutBillsMoveHistoryId, and its move type goes over
        // as the enum's integer value.
        Assert.Equal((11L, 3, (int)BillMoveType.MoveToStackerFromPayout), (move.PayoutBillsMoveHistoryId, move.Count, move.MoveTypeId));
    }

    [Fact]
    public void A_cassette_of_per_denomination_summaries_sums_each_denomination_times_its_count()
    {
        // As the repository's GetById gives it, for the encashment's report: one entry per
        // denomination, its notes in BillsCount.
        var cassette = new Model.Payments.Cassette
        {
            Id = 7,
            Bills = [new() { Denomination = 100, BillsCount = 2 }, new() { Denomination = 500, BillsCount = 1 }],
            PayoutBills = [new() { Denomination = 50, BillsCount = 3 }],
        };

        var sent = ProgramMapper().Map<Garvifen.BusinessObjects.Cassette>(cassette);

        // Counts are weighed in: 100 × 2 + 500 × 1 = 700, and 50 × 3 = 150.
        Assert.Equal((700m, 150m), (sent.Amount, sent.PayoutBillsSum));
    }

    [Fact]
    public void A_payout_carries_its_paid_out_bills_and_a_cassette_without_payout_bills_sums_to_nothing()
    {
        var payout = new Model.Payouts.Payout
        {
            Id = 3,
            PayoutAmount = 70,
            PayoutBills = [new() { Id = 4, Denomination = 50, PayoutId = 3, CassetteId = 7, Type = BillType.Paper }, new() { Id = 5, Denomination = 20, CassetteId = 7 }],
            Cassette = new Model.Payments.Cassette { Id = 7, Bills = [] },
        };

        var sent = ProgramMapper().Map<Garvifen.BusinessObjects.Payouts.Payout>(payout);

        // The second bill sets no PayoutId, so its PayoutID arrives as 0, while CassetteId 7
        // carries over for both bills.
        Assert.Equal([(4L, 3L, 7L), (5L, 0L, 7L)], sent.PayoutBills.Select(b => (b.BillId, b.PayoutID, b.CassId)));
        Assert.Equal(0m, sent.Cassette.Amount);
        // An empty Bills list gives an Amount of 0, but a cassette whose PayoutBills were never
        // set gets no payout sum at all.
        Assert.Null(sent.Cassette.PayoutBillsSum);
    }
}
