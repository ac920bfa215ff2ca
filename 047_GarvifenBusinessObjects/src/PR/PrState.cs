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
        PrStateFloatingByCommand
    }
}
