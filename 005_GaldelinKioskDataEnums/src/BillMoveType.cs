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
<<<<<<< HEAD
    Stacker,
=======

    // Other names the callers use for the members above.
    Stacker = MoveToStackerFromPayout
>>>>>>> issue-4-models
}
