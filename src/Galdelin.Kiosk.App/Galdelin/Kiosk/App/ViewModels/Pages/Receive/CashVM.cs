/*
 * Drives the cash-receiving page: it shows the current client payment, decides when the customer
 * may cancel or proceed, and opens and closes the payments receiver around the page's lifetime.
 * OnCreatedAsync builds the reactive properties from the shared payments context and the
 * receiver's busy and idle events. It then opens the receiver for receiving if it is not already
 * open. Complete and disposal both close the session through CompleteReceive, which acts only
 * while the receiver is open, so a second call does nothing.
 */
using System.Reactive.Linq;
using AutoMapper;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Garvifen.BusinessObjects.PR;
using Observable = System.Reactive.Linq.Observable;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Receive;

public class CashVM : ReactiveVM
{
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IMapper _mapper;
    private readonly IRouterContext _router;

    public CashVM(IPaymentsReceiver paymentsReceiver,
        IClienveldeNixsContext clienveldeNixsContext,
        IMapper mapper,
        IRouterContext router)
    {
        _paymentsReceiver = paymentsReceiver;
        _clienveldeNixsContext = clienveldeNixsContext;
        _mapper = mapper;
        _router = router;
    }

    /// <summary>
    /// Assigned in OnCreatedAsync, not in the constructor, so it is null until the page is created.
    /// </summary>
    public ReactiveProperty<ClienveldeNixDto> Service { get; private set; }

    public ReactiveProperty<bool> CanCancel { get; private set; }
    public ReactiveProperty<bool> CanPay { get; private set; }

    public override async Task OnCreatedAsync()
    {
        // Switch re-subscribes whenever CurrentItem is replaced, so the DTO follows changes inside
        // the current item and drops updates from the previous one.
        Service = _clienveldeNixsContext.Observe(o => o.CurrentItem)
            .Select(currentItem => currentItem.Observe())
            .Switch()
            .Select(currentItem => _mapper.Map<ClienveldeNixDto>(currentItem))
            .ToReactiveProperty();

        // True only when every payment is marked paid. An empty list also yields true, because All
        // over no elements is true.
        var payCompleteState = _clienveldeNixsContext.ClienveldeNixs.Observe()
            .Select(o => o.All(p => p.IsPaid))
            .DistinctUntilChanged();

        var cash = _clienveldeNixsContext.ClienveldeNixs.Observe()
            .Select(o => o.Sum(x => x.TotalCashSum))
            .DistinctUntilChanged();

        var isValidatorBusy = GetIsValidatorBusy();

        // Cancel is allowed only while the validator is idle and no cash has been inserted across
        // all payments. For example, idle with a cash total of 0 gives true, while any inserted
        // sum gives false.
        CanCancel = isValidatorBusy
            .CombineLatest(cash, (isBusy, cash) => !isBusy && cash == 0)
            .ToReactiveProperty();
        CanPay = isValidatorBusy
            .CombineLatest(payCompleteState, (isBusy, isPaid) => !isBusy & isPaid)
            .ToReactiveProperty();

        // Skips BeginReceiveAsync when a receive session is already open, so the receiver is not
        // opened twice.
        if (_paymentsReceiver.State != PrState.OpenedForReceive)
            await _paymentsReceiver.BeginReceiveAsync(ModelDisposedToken);

        await base.OnCreatedAsync();
    }

    /// <summary>
    /// Closes the receive session before navigating, so the completion page comes up after the
    /// receiver has stopped taking cash.
    /// </summary>
    public async Task Complete()
    {
        await CompleteReceive(ModelDisposedToken);
            _router.Navigate("/final/complete-receive");
    }

    private async Task CompleteReceive(CancellationToken token)
    {
        if (_paymentsReceiver.State == PrState.OpenedForReceive)
        {
            await _paymentsReceiver.CompleteReceiveAsync(token);
        }
    }

    protected override async Task OnDisposeAsync(CancellationToken token)
    {
        await CompleteReceive(token);
        await base.OnDisposeAsync(token);
    }

    /// <summary>
    /// Merges the receiver's ValidatorBusy and ValidatorIdle events into one true/false stream.
    /// Replay(1).RefCount() shares a single event subscription between CanCancel and CanPay and
    /// hands the last state to a late subscriber. Until either event fires, nothing is emitted, so
    /// CombineLatest produces no computed value for either property.
    /// </summary>
    private IObservable<bool> GetIsValidatorBusy()
    {
        var validatorBusy = Observable.FromEventPattern(
                x => _paymentsReceiver.ValidatorBusy += x,
                x => _paymentsReceiver.ValidatorBusy -= x)
            .Select(_ => true);

        var validatorIdle = Observable.FromEventPattern(
                x => _paymentsReceiver.ValidatorIdle += x,
                x => _paymentsReceiver.ValidatorIdle -= x)
            .Select(_ => false);

        return validatorBusy.Merge(validatorIdle)
            .DistinctUntilChanged()
            .Replay(1).RefCount();
    }
}
