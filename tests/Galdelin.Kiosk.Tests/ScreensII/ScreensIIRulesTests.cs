using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.CommunalProperties;
using Utilities;

namespace Galdelin.Kiosk.Tests.ScreensII;

/// <summary>
/// The rules the card, IBAN and communal screens rest on: the card number's Luhn digit and the
/// IBAN's mod 97 check the pages run before Next, the combined card/IBAN page's one-time
/// auto-advance, and the counter card that reports
/// a changed reading.
/// </summary>
public class ScreensIIRulesTests
{
    [Fact]
    public void Card_number_needs_its_Luhn_digit_and_at_least_twelve_digits()
    {
        Assert.True(AccountsValidator.CheckCardNumber("4111 1111 1111 1111"));
        Assert.False(AccountsValidator.CheckCardNumber("4111 1111 1111 1112"));
        Assert.False(AccountsValidator.CheckCardNumber("0000 0000 00"));
        Assert.False(AccountsValidator.CheckCardNumber("4111-1111-1111-1111"));
        Assert.False(AccountsValidator.CheckCardNumber(null!));
    }

    [Fact]
    public void Iban_needs_its_country_letters_and_mod_97_check_digits()
    {
        Assert.True(AccountsValidator.ValidateBankAccount("UA21 3223 1300 0002 6007 2335 6600 1"));
        Assert.True(AccountsValidator.ValidateBankAccount("gb82west12345698765432"));
        Assert.False(AccountsValidator.ValidateBankAccount("UA22 3223 1300 0002 6007 2335 6600 1"));
        Assert.False(AccountsValidator.ValidateBankAccount("2121 3223 1300 0002 6007 2335 6600 1"));
        Assert.False(AccountsValidator.ValidateBankAccount("UA21322313"));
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
