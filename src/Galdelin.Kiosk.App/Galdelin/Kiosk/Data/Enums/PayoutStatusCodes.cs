/*
 * Payout progress numbered 0 to 3. Unknown is -1, so the default value is InitiatedPayout.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum PayoutStatusCodes
{
    Unknown = -1,
    InitiatedPayout = 0,
    StartedPayout = 1,
    CompletedPayout = 2,
    CompletedPayoutWithError = 3
}
