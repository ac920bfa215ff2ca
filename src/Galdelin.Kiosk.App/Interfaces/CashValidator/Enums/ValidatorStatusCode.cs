/*
 * Status codes where 0 means OK and errors run from 1000 upward; the drivers' own codes follow from
 * 1100, each with a value of its own so that its name is what a log shows.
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
		STATUS_INVALID_PARAM = 1040,
		NotFound = 1100,
		PortError = 1101,
		CantOpenPort = 1102,
		CantReadPort = 1103,
		CantWritePort = 1104,
		CantAccessPort = 1105,
		InvalidResponseData = 1106,
		InvalidChecksum = 1107,
		PortNotOpen = 1108,
		PortIsNotAvaliable = 1109,
		ProblemWriting = 1110,
		MessageCorrupt = 1111,
		InvalidParameterCommand = 1112,
		InvalidParameterBill = 1113,
		InvalidBill = 1114,
		ValidatorNotDetected = 1115,
		DETECT_FAILED = 1116,
		CANNOT_DETECT_PORT = 1117,
		COMMUNICATION_ERROR = 1118,
		COMMAND_PROCESSING_ERROR = 1119,
		ERROR_SENDING_COMMAND = 1120,
		LOGICAL_ERROR = 1121,
		ERROR_TO_READY = 1122
	}
}
