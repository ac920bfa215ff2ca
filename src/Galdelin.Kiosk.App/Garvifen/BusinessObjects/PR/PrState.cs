/*
 * States a PR component reports, numbered from zero, so PrStateUnknown is the default.
 */
namespace Garvifen.BusinessObjects.PR
{
    public enum PrState
    {
        PrStateUnknown,
        PrStateIdle,
        PrStateError,
        PrStateValidation,
        PrStateReceiving,
        PrStateClosing,
        PrStateFloating,
        PrStateFloatingEmptyCass,
        PrStateFloatingByCommand,

        // Added for the names the callers use that stand for no existing member.
        PR_STATE_DEINIT = 9,
        PR_STATE_DESTROYING = 10,
        Locked = 11,
        Main = 12,
        NotFound = 13,
        Stacked = 14,
        PathNoTake = 15,
        AwaitingApproval = 16,
        PrStateStarted = 17,
        ZeroDataReceived = 18,
        DRD = 19,
        SEARCH_PAYMENT_SYSTEM = 20,
        SEARCH_SERVICE = 21,
        PAYMENT = 22,
        PAYMENT_ACCEPTED = 23,
        PAYMENT_COMPLETED = 24,

        // Other names the callers use for the members above.
        PR_WAIT = PrStateIdle,
        IDLE = PrStateIdle,
        Ready = PrStateIdle,
        PR_ERROR = PrStateError,
        ERROR = PrStateError,
        Error = PrStateError,
        PR_CHECKING = PrStateValidation,
        PR_BUSY = PrStateReceiving,
        Receiving = PrStateReceiving,
        OpenedForReceive = PrStateReceiving,
        PAYMENT_IN = PrStateReceiving,
        PR_CLOSING = PrStateClosing,
        PR_CASHBOX_DROP = PrStateFloating,
        PayoutOperation = PrStateFloatingByCommand
    }
}
