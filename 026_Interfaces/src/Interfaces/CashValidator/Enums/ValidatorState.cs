/*
 * Device states returned by Poll and CurrentState, in three numeric blocks: 0x10–0x1C, 0x41–0x47
 * and 0x80–0x99. Undefined is 0, so default(ValidatorState) is Undefined.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorState
	{
		Undefined = 0x00,
		PowerUp = 0x10,
		PowerUpWithBillInValidator = 0x11,
		PowerUpWithBillInStacker = 0x12,
		Initialize = 0x13,
		Idling = 0x14,
		Accepting = 0x15,
		/// <summary>
		/// 0x16 has no member, so Accepting (0x15) is followed directly by Stacking (0x17).
		/// </summary>
		Stacking = 0x17,
		Returning = 0x18,
		Disabled = 0x19,
		Holding = 0x1A,
		Busy = 0x1B,
		Rejecting = 0x1C,
		CassetteFull = 0x41,
		CassetteRemoved = 0x42,
		ValidatorJammed = 0x43,
		BillJammed = 0x44,
		Cheated = 0x45,
		Pause = 0x46,
		Failure = 0x47,
		/// <summary>
		/// Escrow (0x80) opens the last block, which runs up to BillTransferedToStacker (0x99).
		/// </summary>
		Escrow = 0x80,
		BillStacked = 0x81,
		BillReturned = 0x82,
		Dispensing = 0x83,
		Dispensed = 0x84,
		HopperJammed = 0x85,
		Halted = 0x86,
		Timeout = 0x87,
		IncompletePayout = 0x88,
		Emptying = 0x89,
		Emptied = 0x8A,
		SmartEmptying = 0x8B,
		SmartEmptied = 0x8C,
		NoteStored = 0x8D,
		NotePathOpen = 0x8E,
		Floating = 0x8F,
		Floated = 0x90,
		IncompleteFloat = 0x91,
		NoteHeldInBezel = 0x92,
		JamRecovery = 0x93,
		ErrorDuringPayout = 0x94,
		NoteIntoStoreAtReset = 0x95,
		NoteIntoStackerAtReset = 0x96,
		NoteDispensedAtReset = 0x97,
		NotRespond = 0x98,
		BillTransferedToStacker = 0x99
	}
}
