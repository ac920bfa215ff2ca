/*
 * The eSSP codes NVValidator uses: the command codes it writes into CommandData[0], and the codes
 * of a reply, which are the generic status in byte 0 and the poll events after it.
 */
namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITL
{
	public enum eSSPCommands : byte
	{
		RESET = 0x01,
		SET_INHIBITS = 0x02,
		SETUP_REQUEST = 0x05,
		SET_PROTOCOL_VERSION = 0x06,
		POLL = 0x07,
		REJECT_BANKNOTE = 0x08,
		DISABLE = 0x09,
		ENABLE = 0x0A,
		LAST_REJECT_CODE = 0x17,
		HOLD = 0x18,
		SYNC = 0x11,
		GENERATOR = 0x4A,
		MODULUS = 0x4B,
		KEY_EXCHANGE = 0x4C
	}

	public enum eSSPResponses : byte
	{
		/// <summary>
		/// Generic statuses, byte 0 of every reply.
		/// </summary>
		OK = 0xF0,
		UNKNOWN = 0xF2,
		WRONG_PARAMS = 0xF3,
		PARAM_OUT_OF_RANGE = 0xF4,
		BUSY = 0xF5,
		SOFTWARE_ERROR = 0xF6,
		FAIL = 0xF8,
		KEY_NOT_SET = 0xFA,

		/// <summary>
		/// Poll events. READ, CREDIT, STACKED and the note-cleared events are followed by a
		/// channel byte.
		/// </summary>
		SlaveReset = 0xF1,
		READ = 0xEF,
		CREDIT = 0xEE,
		REJECTING = 0xED,
		REJECTED = 0xEC,
		STACKED = 0xEB,
		SAFE_NOTEJAM = 0xEA,
		SAFE_NOTEJAM_UNSAFE = 0xE9,
		DISABLED = 0xE8,
		STACKER_FULL = 0xE7,
		FRAUD_ATTEMPT = 0xE6,
		COMMAND_RECYCLING = 0xE1,
		DROP_CASSETTE_FULL = 0xE2,
		DROP_CASSETTE_REMOVED = 0xE3,
		ReadSpecial = 0xE4,
		STACKING = 0xCC,
		Reset = 0xB6
	}
}
