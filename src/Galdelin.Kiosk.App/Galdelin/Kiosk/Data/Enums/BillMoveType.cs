/*
 * Kinds of bill movement numbered 0 to 3, with Unknown as the default.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum BillMoveType
{
    Unknown,
    MoveToStackerFromPayout,
    MoveToStackerFromPayoutDuringEncash,
    MoveToStackerFromPayoutDuringEmptyCass,

    // Other names the callers use for the members above.
    Stacker = MoveToStackerFromPayout
}
