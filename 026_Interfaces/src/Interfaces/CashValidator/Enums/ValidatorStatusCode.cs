/*
 * Status codes where 0 means OK and errors run from 1000 upward.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorStatusCode
	{
		STATUS_OK = 0,
		STATUS_ERROR = 1000,
		STATUS_OPEN_ERROR = 1001,
		STATUS_READ_ERROR = 1002,
		STATUS_WRITE_ERROR = 1003,
		STATUS_NOT_FOUND = 1004,
		STATUS_TIMEOUT = 1010,
		STATUS_SYNTAX_ERROR = 1020,
		STATUS_CRC_ERROR = 1030,
		STATUS_INVALID_PARAM = 1040
	}
}
