/*
 * Failure codes passed to GetFailureCodeDescr, in separate numeric blocks: 0x50–0x5F, 0xA2–0xB3
 * and 0x01–0x0D, split by the inner comments, with no overlaps. The drivers' own names are second
 * names of the code they mean; the transport motor names are the CashCode codes. NFC (a failure
 * the kiosk reports itself) has a value of its own.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorFailureCode
	{
		Undefined = 0x00,

		StackMotor = 0x50,

		TranspMotorSpeed = 0x51,
		TranspMotor = 0x52,
		AlignMotor = 0x53,
		CassetteStatus = 0x54,
		OpticSensor = 0x55,
		MagneticSensor = 0x56,
		CapacitanceSensor = 0x5f,
		DropCassetteMotorFailure = StackMotor,
		TransportMotorSpeedFailure = TranspMotorSpeed,
		TransportSpeedMotorFailure = TranspMotorSpeed,
		TransportMotorFailure = TranspMotor,
		AligningMotorFailure = AlignMotor,
		InitialCassetteStatusFailure = CassetteStatus,
		OpticSensorsFailure = OpticSensor,
		OpticCanFailure = OpticSensor,
		InductiveSensorFailure = MagneticSensor,
		IndutionSensorFailure = MagneticSensor,
		CapacitanceSensorFailure = CapacitanceSensor,
		CapSensorFailure = CapacitanceSensor,

		// jcm
		JcmStackMotor = 0xA2,

		JcmTranspMotorSpeed = 0xA5,
		JcmTranspMotor = 0xA6,
		JcmCashbox = 0xAB,
		JcmValidatorRemoved = 0xAF,
		JcmBootRom = 0xB0,
		JcmExternalRom = 0xB1,
		JcmRom = 0xB2,
		JcmExternalRomWriting = 0xB3,
		StackMotorFailure = JcmStackMotor,
		CashBoxNotReady = JcmCashbox,
		WrongValidatorHeadTypeInstalled = JcmValidatorRemoved,
		BootRomFailure = JcmBootRom,
		ExternalRomFailure = JcmExternalRom,
		RomFailure = JcmRom,
		ExternalRomWritingFailure = JcmExternalRomWriting,

		// safe
		PayoutFlapSensor = 0x01,

		ExitSensor = 0x02,
		Coil1Sensor = 0x03,
		Coil2Sensor = 0x04,
		UnitNotInitialised = 0x05,
		ChecksumError = 0x06,
		RecalibrationByCommandRequired = 0x07,
		MotorOptoSlot1Error = 0x08,
		MotorOptoSlot2Error = 0x09,
		ExitSensorError2 = 0x0D,
		/// <summary>
		/// Max follows ExitSensorError2 and so equals 0x0E, which is smaller than every value in
		/// the 0x50 and 0xA2 blocks.
		/// </summary>
		Max,
		NFC = 0xF0
	}
}
