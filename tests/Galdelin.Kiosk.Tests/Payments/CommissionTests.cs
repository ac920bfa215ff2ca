using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.Commissions;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// The fee of a cash payment as the payment model's standard processor computes it from the
/// service's commission tiers.
/// </summary>
public class CommissionTests
{
    private static readonly DateTime Noon = new(2026, 3, 2, 12, 0, 0);

    private static readonly List<Commission> Tiers =
    [
        new() { AmountFrom = 0, AmountTo = 500, Sum = 1, Rate = 0.02m, Min = 10 },
        new() { AmountFrom = 500.01m, AmountTo = 5000, Rate = 0.01m, Max = 30 },
    ];

    [Fact]
    public void Fee_comes_from_the_tier_of_the_amount_within_its_minimum_maximum_and_the_cash()
    {
        var processor = new CommissionProcessorStandart();

        Assert.Equal(10m, processor.CommissionByCashSum(Tiers, 300, Noon, out var first, false));
        Assert.Same(Tiers[0], first);
        Assert.Equal(11m, processor.CommissionByCashSum(Tiers, 500, Noon, false));
        Assert.Equal(10m, processor.CommissionByCashSum(Tiers, 1000, Noon, false));
        Assert.Equal(30m, processor.CommissionByCashSum(Tiers, 4000, Noon, false));
        // The minimum never takes more than was put in.
        Assert.Equal(5m, processor.CommissionByCashSum(Tiers, 5, Noon, false));
        // By pay sum the fee comes on top of the amount.
        Assert.Equal(10m, processor.CommissionByPaySum(Tiers, 5, Noon, false));
    }

    [Fact]
    public void Amount_above_every_tier_has_no_fee_unless_the_highest_tier_is_asked_for()
    {
        var processor = new CommissionProcessorStandart();

        Assert.Equal(0m, processor.CommissionByCashSum(Tiers, 6000, Noon, out var none, false));
        Assert.Null(none);
        Assert.Equal(30m, processor.CommissionByCashSum(Tiers, 6000, Noon, out var highest, true));
        Assert.Same(Tiers[1], highest);
    }
}
