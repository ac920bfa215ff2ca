/*
 * Reasons for an error during payout, numbered 0 to 4 in declared order.
 */
namespace Interfaces.CashValidator.Events
{
	public enum ErrorDuringPayoutCodes
	{
		ReverseValidationFail,
		NoteJammedInTransport,
		CashboxError,
		PayoutStalled,
		PayoutCancelledDueToPollTimeout
	}
}
