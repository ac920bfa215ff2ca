/*
 * Tracks whether the payments receiver should be treated as unavailable and relays its events as
 * plain StateChanged and StateError events. Each idle, error or service-unavailable event from the
 * receiver first recomputes IsUnavailable and then notifies, so listeners always read the updated
 * flag. Errors raise StateError before StateChanged. The flag is also computed once at
 * construction, so it is valid before any event arrives.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common;
using Interfaces.PaymentReceiver.Event;
using Garvifen.BusinessObjects.PR;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;

public class PaymentsReceiverState : IPaymentsReceiverState, IAsyncDisposable
{
    private readonly IPaymentsReceiver _paymentsReceiver;
    public bool IsUnavailable {get; private set;}
    
    /// <summary>
    /// Receiver states that by themselves make IsUnavailable true.
    /// </summary>
    protected readonly HashSet<PrState> DisablePaymentReciveStates = new HashSet<PrState>()
    {
        PrState.PR_STATE_DEINIT,
        PrState.PR_STATE_DESTROYING
    };
    
    /// <summary>
    /// Error types tested as flags; if any one of them is set in the current ErrorType, the
    /// receiver counts as unavailable.
    /// </summary>
    protected readonly HashSet<PR_ERROR_TYPE> DisablePaymentReciveErrorTypes = new HashSet<PR_ERROR_TYPE>()
    {
        PR_ERROR_TYPE.PR_ERR_COMUNICATION,
        PR_ERROR_TYPE.PR_ERR_DEVICE,
        PR_ERROR_TYPE.PR_ERR_IDLE_TIMEOUT
    };

    public PaymentsReceiverState(IPaymentsReceiver paymentsReceiver)
    {
        _paymentsReceiver = paymentsReceiver;
        _paymentsReceiver.StateChanged += OnStateChanged;
        _paymentsReceiver.StateIdle += StateIdle;
        _paymentsReceiver.StateError += OnStateError;
        _paymentsReceiver.ServiceUnavailable += ServiceUnavailable;
        UpdateIsUnavailable();
    }

    public event EventHandler? StateChanged;
    public event EventHandler? StateError;
    
    public void UpdateIsUnavailable()
    {
        var state = _paymentsReceiver.State;
        var errorType = _paymentsReceiver.ErrorType;
        // HasFlag tests bits, so a combined error value that includes PR_ERR_DEVICE among other
        // bits gives true. A state outside the first set together with an error value that has
        // none of these bits gives false.
        IsUnavailable = DisablePaymentReciveStates.Contains(state) ||
                        DisablePaymentReciveErrorTypes.Any(x => errorType.HasFlag(x));
    }

    public ValueTask DisposeAsync()
    {
        // Removes exactly the handlers the constructor added, so the receiver no longer calls into
        // this object.
        _paymentsReceiver.StateChanged -= OnStateChanged;
        _paymentsReceiver.StateIdle -= StateIdle;
        _paymentsReceiver.StateError -= OnStateError;
        _paymentsReceiver.ServiceUnavailable -= ServiceUnavailable;
        
        return ValueTask.CompletedTask;
    }

    private void OnStateChanged(object? sender, StateChangedEventArgs e)
    {
    }
    
    private void ServiceUnavailable(object? sender, EventArgs e)
    {
        UpdateIsUnavailable();
        OnStateChanged();
    }

    private void OnStateError(object? sender, EventArgs e)
    {
        UpdateIsUnavailable();
        InvokeStateError();
        OnStateChanged();
    }

    private void StateIdle(object? sender, EventArgs e)
    {
        UpdateIsUnavailable();
        OnStateChanged();
    }
    
    private void OnStateChanged()
    {
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void InvokeStateError()
    {
        StateError?.Invoke(this, EventArgs.Empty);
    }
}
