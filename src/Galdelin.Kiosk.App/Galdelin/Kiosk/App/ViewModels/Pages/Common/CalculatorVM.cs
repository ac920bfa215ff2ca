/*
 * As the customer types an amount, calculates the commission on it and the net sum that will be
 * paid for the current client payment. The amount input is created in the constructor and attached
 * to the on-screen keyboard in OnCreatedAsync, after the reactive properties are built. It is
 * detached again on Dispose.
 */
using System.Reactive.Linq;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Common;

[PublicAPI]
public class CalculatorVM : ReactiveVM
{
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IKeyboardContext _keyboardContext;

    public CalculatorVM(IClienveldeNixsContext clienveldeNixsContext,
        IKeyboardContext keyboardContext,
        IInputFactory inputFactory)
    {
        _clienveldeNixsContext = clienveldeNixsContext;
        _keyboardContext = keyboardContext;

        AmountInput = inputFactory.Amount();
    }

    public ReactiveProperty<decimal> TotalSum { get; private set; } = null!;
    public ReactiveProperty<decimal> CommissionSum { get; private set; } = null!;
    public ReactiveProperty<decimal> PaySum { get; private set; } = null!;
    public ReactiveProperty<decimal> PayMin { get; private set; } = null!;
    private IAmountUserInput AmountInput { get; }

    public override Task OnCreatedAsync()
    {
        var totalSum = AmountInput.Observe(o => o.Amount);

        // Replay(1).RefCount() shares one commission computation between CommissionSum and the
        // pay-sum stream, and keeps the latest value for WithLatestFrom.
        var commissionSum = totalSum
            .Select(o => _clienveldeNixsContext.CurrentItem.GetCommissionByPaySum(o))
            .Replay(1).RefCount();

        // Pairs each amount with the most recent commission. For example, an amount of 100 with a
        // commission of 3 gives a pay sum of 97.
        var paySum = totalSum.WithLatestFrom(commissionSum, (total, commission) => total - commission);

        TotalSum = totalSum.ToReactiveProperty();
        CommissionSum = commissionSum.ToReactiveProperty();
        PaySum = paySum.ToReactiveProperty();
        PayMin = _clienveldeNixsContext.CurrentItem.Observe(o => o.PayMin).ToReactiveProperty();

        // Attached only after the properties exist, so the first amounts typed reach subscribed
        // streams.
        _keyboardContext.Attach(AmountInput);

        return base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        // Releases the keyboard so the next page can attach its own input.
        _keyboardContext.Detach();
        base.Dispose();
    }
}
