/*
 * Account kinds numbered 0 to 3, with Current as the default.
 */
namespace Garvifen.BusinessObjects.BncObjects
{
    public enum AccountType
    {
        Current = 0,

        Card = 1,

        Saving = 2,

        Deposit = 3
    }
}
