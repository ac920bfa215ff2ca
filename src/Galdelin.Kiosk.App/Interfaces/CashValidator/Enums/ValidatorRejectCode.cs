/*
 * Reject reasons mapped to text by GetRejectCodeDescr, laid out in blocks: 0x00–0x1A, 0x60–0x6D,
 * 0x71–0x7E and 0x92–0x95. Zero is NoteAccepted, so default(ValidatorRejectCode) reads as
 * accepted. The drivers' own names are second names of the code they mean (the CashCode and
 * CashFlow ones in the cc and cashflow blocks, the JCM ones in the jcm block); InsertionError,
 * OperationError and LengthError are the JCM codes.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorRejectCode
	{
		NoteAccepted = 0x00,
		NoteLengthIncorrect = 0x01,
		InvalidNote = 0x02,
		InvalidNote1 = 0x03,
		InvalidNote2 = 0x04,
		InvalidNote3 = 0x05,
		ChannelInhibited = 0x06,
		SecondNoteInsertedDuringRead = 0x07,
		HostRejectedNote = 0x08,
		InvalidNote4 = 0x09,
		InvalidNoteRead0 = 0x0A,
		NoteTooLong = 0x0B,
		ValidatorDisabled = 0x0C,
		MechanismSlowOrStalled = 0x0D,
		StrimAttempt = 0x0E,
		FraudChannelReject = 0x0F,
		NoNotesInserted = 0x10,
		InvalidNoteRead = 0x11,
		TwistedNoteDetected = 0x12,
		EscrowTimeOut = 0x13,
		BarCodeScanFail = 0x14,
		InvalidNoteRead1 = 0x15,
		InvalidNoteRead2 = 0x16,
		InvalidNoteRead3 = 0x17,
		InvalidNoteRead4 = 0x18,
		IncorrectNoteWidth = 0x19,
		NoteTooShort = 0x1A,

		// jcm
		InsertionError = 0x71,

		MagneticPatternError = 0x72,
		SensorDetectedSomething = 0x73,
		DataAmplitudeError = 0x74,
		FeedError = 0x75,
		DenominationAssessingError = 0x76,
		PhotoPatternError = 0x77,
		PhotoLevelError = 0x78,
		BillWasDisabled = 0x79,
		Reserved = 0x7A,
		OperationError = 0x7B,
		ABillWasDetectedAtTheWrongTime = 0x7C,
		LengthError = 0x7D,
		ColorPatternError = 0x7E,
		RemainingBillInHead = SensorDetectedSomething,
		InhibitError = BillWasDisabled,
		WrongTiming = ABillWasDetectedAtTheWrongTime,

		// cc
		Insertion = 0x60,

		Magnetic = 0x61,
		Remained = 0x62,
		Multiplying = 0x63,
		Conveying = 0x64,
		Identification = 0x65,
		Verification = 0x66,
		Optic = 0x67,
		Inhibit = 0x68,
		Capacity = 0x69,
		Operation = 0x6A,
		/// <summary>
		/// 0x6B has no member, so that byte cast to this enum prints as a bare number.
		/// </summary>
		Length = 0x6C,
		Uv = 0x6D,
		InsertError = Insertion,
		DielectricError = Magnetic,
		PreviouslyInsertedBillRemainsInHeader = Remained,
		PreviousBillInHead = Remained,
		CompensationErrorMultiplyingFactorError = Multiplying,
		CompensationError = Multiplying,
		BillTransportError = Conveying,
		IdentificationError = Identification,
		VerificationError = Verification,
		OpticSensorError = Optic,
		OpticError = Optic,
		RejectByInhibitDenominationError = Inhibit,
		InhibitedDenominationError = Inhibit,
		CapacitanceError = Capacity,
		CapacityError = Capacity,
		BanknoteUvPropertiesDoNotMeetThePredefinedCriteria = Uv,
		UVError = Uv,

		// cashflow
		Barcode = 0x92,

		BarcodeData = 0x93,
		BarcodeStart = 0x94,
		BarcodeStop = 0x95,
		BillTakenWasTreatedAsABarcodeButNoReliableDataCanBeReadFromIt = Barcode,
		NoiseErrorOnBarcode = Barcode,
		BarcodeDataWasReadButIsInconsistent = BarcodeData,
		DataInconsistenceErrorOnBarcode = BarcodeData,
		BarcodeWasNotReadAsNoSynchronizationWasEstablished = BarcodeStart,
		SyncOrEndMarkerErrorOnBarcode = BarcodeStart,
		BarcodeWasReadButTrailingDataIsCorrupt = BarcodeStop,
		TrailDataErrorOnBarcode = BarcodeStop,
		/// <summary>
		/// Max is set to 0x96, one above BarcodeStop, so it is larger than every named reject code.
		/// </summary>
		Max = 0x96
	}
}
