/*
 * Ways a bill is moved into the stacker; Unknown is zero and the default.
 */
namespace Garvifen.BusinessObjects.Payouts
{
    public enum BillMoveType
    {
        Unknown,
        MoveToStackerFromPayout,
        MoveToStackerFromPayoutDuringEncash,
        MoveToStackerFromPayoutDuringEmptyCass,
        MovedToStackerDuringCommand,
    }
}
