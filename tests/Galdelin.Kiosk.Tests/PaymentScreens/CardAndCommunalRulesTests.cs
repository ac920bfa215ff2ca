using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;
using System.Reflection;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Helpers;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The rules the card/IBAN and communal screens rest on: when the combined card/IBAN page goes on,
/// the communal bills' sums and commissions, and the counter card that reports a changed reading.
/// </summary>
public class CardAndCommunalRulesTests
{
    [Fact]
    public void Combined_card_or_iban_page_goes_on_only_with_consent_and_a_complete_receiver()
    {
        Assert.False(CombinatedCreditCardRules.CanProceed(false, false, true, true, true, true));
        Assert.True(CombinatedCreditCardRules.CanProceed(true, false, true, false, false, false));
        Assert.False(CombinatedCreditCardRules.CanProceed(true, true, true, false, true, false));
        Assert.True(CombinatedCreditCardRules.CanProceed(true, true, false, false, true, true));
        Assert.Equal("UA213223130000026007233566001", CombinatedCreditCardRules.BuildIban("213223130000026007233566001"));
        // Token places take the digits in turn, the pattern's own digits stay, the rest is dropped.
        Assert.Equal("380501234567", CombinatedCreditCardRules.BuildReceiverPhone("+380 (dd) ddd-dd-dd", 'd', "501234567"));
        Assert.Equal("380501", CombinatedCreditCardRules.BuildReceiverPhone("+380 (dd) ddd-dd-dd", 'd', "501"));
        Assert.Equal("UA 12 34", CombinatedCreditCardRules.NormalizeIbanDisplayPattern("  12 34"));
    }

    /// <summary>A payment whose commission is a sum divided by Divisor, or 2 on a bill's cash.</summary>
    public class Payment : DispatchProxy
    {
        public CommunalInfo Communal { get; set; }
        public decimal Divisor { get; set; } = 100;

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "get_CommunalInfoContext" => Communal,
            nameof(IClienveldeNix.GetCommissionByPaySum) => (decimal)args[0] / Divisor,
            nameof(IClienveldeNix.CommissionByCashSum) => 2m,
            _ => null,
        };

        public static IClienveldeNix With(CommunalInfo communal, out Payment payment)
        {
            var proxy = DispatchProxy.Create<IClienveldeNix, Payment>();
            payment = (Payment)(object)proxy;
            payment.Communal = communal;
            return proxy;
        }
    }

    [Fact]
    public void Communal_bills_add_up_only_when_chosen_and_above_zero_with_commission_per_bill_or_on_the_whole()
    {
        var own = Payment.With(null!, out var ownPayment);
        ownPayment.Divisor = 10;
        var communal = new CommunalInfo
        {
            CommunalUtilities =
            [
                new() { UtilityToPay = true, PayAmount = 120, UtilityService = own },
                new() { UtilityToPay = true, PayAmount = 30, UtilityService = own },
                new() { UtilityToPay = false, PayAmount = 50, UtilityService = own },
                new() { UtilityToPay = true, PayAmount = 0, UtilityService = own },
            ],
        };
        var payment = Payment.With(communal, out _);

        Assert.Equal(150m, payment.GetPaySumForCommunal());
        // One commission on the combined sum.
        Assert.Equal(1.5m, payment.GetTotalCommissionSumForCommunal());
        Assert.Equal(151.5m, payment.GetPaySumWithCommissionForCommunal());

        // Bills paid as services of their own: each bill's own commission.
        communal.ConvertToClientServices = true;
        Assert.Equal(15m, payment.GetTotalCommissionSumForCommunal());
        Assert.Equal(165m, payment.GetPaySumWithCommissionForCommunal());
        // One bill without its service sends the whole payment back to one commission on the sum.
        communal.CommunalUtilities[2].UtilityService = null!;
        Assert.Equal(151.5m, payment.GetPaySumWithCommissionForCommunal());
        Assert.Equal(2m, CommunalUtilityHelper.CalculateCommissionSum(communal.CommunalUtilities[2], payment));
        Assert.Equal(0m, Payment.With(null!, out _).GetPaySumForCommunal());
    }

    [Fact]
    public void Counter_card_reports_the_held_counters_reading_and_lets_a_replaced_one_go()
    {
        var first = new Counter { PreviousIndicators = 100 };
        var second = new Counter();
        using var card = new CardView(first);
        var names = new List<string>();
        card.PropertyChanged += (_, e) => names.Add(e.PropertyName!);

        first.CurrentIndicators = 120;
        Assert.True(first.IsEntered);
        Assert.Equal(20, first.DifferenceInIndicators);
        card.Counter = second;
        first.CurrentIndicators = 90;
        second.PaySum = 15;

        Assert.False(first.IsEntered);
        Assert.Equal(["Counter.CurrentIndicators", "Counter", "Counter.PaySum"], names);
    }
}
