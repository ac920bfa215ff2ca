/*
 * The payment module's state, mirrored here by the payments receiver each time it changes, so that
 * code without access to the receiver (dispatcher, network watchers, system tasks) can wait until no
 * payment is in progress.
 */
using Garvifen.BusinessObjects.PR;

namespace Utilities;

public static class PaymentProcessing
{
    public static PrState PaymentReceiverState { get; set; }

    /// <summary>
    /// True while a payment session is open (the receiver is in PR_BUSY).
    /// </summary>
    public static bool IsBusy => PaymentReceiverState == PrState.PR_BUSY;
}
