/*
 * Values read through ICashValidator.BNFState; Unknown is 0 and so the default.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorBNFState
	{
		Unknown,
		OK,
		NotAttached,
		Error
	}
}
