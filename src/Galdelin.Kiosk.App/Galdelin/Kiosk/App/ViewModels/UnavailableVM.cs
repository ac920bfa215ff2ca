/*
 * Turns the payment receiver's state into a single out-of-service flag for the view.
 */
using Galdelin.Kiosk.Common;
using DotNetify;
using Garvifen.BusinessObjects.PR;
using Interfaces.PaymentReceiver.Event;
using System;
using System.Reactive.Linq;

namespace Galdelin.Kiosk.App.ViewModels;

public class UnavailableVM : ReactiveVM
{
    #region Fields

    private readonly IPaymentsReceiver _paymentsReceiver;

    #endregion

    #region Properties

    public ReactiveProperty<bool> IsUnavailable { get; }

    #endregion

    #region Constructor

    public UnavailableVM(IPaymentsReceiver paymentsReceiver)
    {
        _paymentsReceiver = paymentsReceiver;

        IsUnavailable = GetIsUnavailable().ToReactiveProperty();
    }

    #endregion

    #region Methods

    private IObservable<bool> GetIsUnavailable()
    {
        // Starts with the receiver's current state, then follows StateChanged. NotFound and Error
        // map to true and every other state maps to false. DistinctUntilChanged emits only flips,
        // so a move from Error to NotFound sends nothing new.
        return Observable.FromEventPattern<StateChangedEventArgs>(
                x => _paymentsReceiver.StateChanged += x,
                x => _paymentsReceiver.StateChanged -= x)
            .Select(x => x.EventArgs.State)
            .StartWith(_paymentsReceiver.State)
            .Select((PrState state) => state is PrState.NotFound or PrState.Error)
            .DistinctUntilChanged();
    }

    #endregion
}
