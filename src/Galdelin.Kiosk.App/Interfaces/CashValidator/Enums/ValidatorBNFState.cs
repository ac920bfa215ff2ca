/*
 * Values read through ICashValidator.BNFState; Unknown is 0 and so the default. None and BNF_NONE
 * (no note feeder) are Unknown's value, BNF (a feeder that works) is OK's.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorBNFState
	{
		Unknown,
		OK,
		NotAttached,
		Error,
		None = Unknown,
		BNF_NONE = Unknown,
		BNF = OK
	}
}
