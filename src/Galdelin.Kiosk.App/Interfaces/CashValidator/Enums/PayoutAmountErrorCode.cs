/*
 * Outcome codes returned through the out parameter of payout and float calls.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum PayoutAmountErrorCode
	{
		NoError,
		NotEnoughValueInDevice,
		CannotPayExactAmount,
		DeviceBusy,
		DeviceDisabled,
		GeneralError
	}
}
