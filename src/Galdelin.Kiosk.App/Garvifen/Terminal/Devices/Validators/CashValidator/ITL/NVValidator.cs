/*
 * Drives a banknote validator over a serial link by sending one-byte command codes, with optional
 * data bytes, through a shared SSP command buffer. Detect finds or opens the port, negotiates
 * encryption keys, reads the setup table, resets the unit and sets inhibits. Open then starts a
 * background thread that polls about every 100 ms. Each poll response becomes a ValidatorState
 * plus a data byte, and an event is raised only when that pair changes. Almost every command and
 * the poll loop share the cmd object and the locker lock, so only one exchange runs at a time.
 * Detect must succeed before polling can start.
 */
namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITL
{
	#region Using Directives

	using System;
	using System.Threading;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Linq;

	using Interfaces.CashValidator.Enums;
	using Interfaces.CashValidator.Events;
	using Galdelin.Kiosk.Interfaces.Exceptions;
	using Garvifen.Terminal.Devices.Validators.CashValidator;

	#endregion Using Directives

	/// <summary>
	/// Validator driver built on BaseValidator. Most methods write their command into the single
	/// cmd object and read the device's answer back from it.
	/// </summary>
	public class NVValidator : BaseValidator
	{
		#region Variables And Properties

		/// <summary>
		/// Transport that opens the port and frames each command. DisposeInternal replaces it with
		/// a fresh instance.
		/// </summary>
		private SSPComms eSSP;
		/// <summary>
		/// Key material for the exchange in NegotiateKeys. The host intermediate key is sent from
		/// here, and the slave intermediate key read from the response is stored back here.
		/// </summary>
		private SSP_KEYS keys;
		/// <summary>
		/// Shared command buffer. CommandData[0] holds the command code and ResponseData is
		/// overwritten by each reply, so a second command sent before the first reply is read would
		/// lose that reply.
		/// </summary>
		private SSP_COMMAND cmd;
		private SSP_FULL_KEY sspKey;
		/// <summary>
		/// Passed to every SSPSendCommand call together with the command.
		/// </summary>
		private SSP_COMMAND_INFO info;

		private char m_UnitType;
		/// <summary>
		/// Incremented by Poll for every credit event and never reset by this class.
		/// </summary>
		private int m_NumStackedNotes;
		private int m_NumberOfChannels;
		/// <summary>
		/// Three-byte multiplier assembled big-endian by Identify; defaults to 1.
		/// </summary>
		private int m_ValueMultiplier;

		/// <summary>
		/// Bill table indexed by channel number. Identify rebuilds it, and GetBillInfo,
		/// GetBillIndex and IsBillSupported read it.
		/// </summary>
		private List<BillInfo> m_UnitDataList;

		private string portName = "-1";
		private string firmware = string.Empty;

		protected string PartNum
		{
			get; set;
		}

		protected string SerialNum
		{
			get; set;
		}

		protected int MaxTabSize
		{
			get; set;
		}

		/// <summary>
		/// Guards cmd, NeedToSendPoll, IdlingTime and _stackRequested. The poll thread holds it for
		/// a whole cycle, including event dispatch, so public commands wait until the cycle ends.
		/// C# lock is reentrant, so nested calls such as Reset calling SendSync do not block
		/// themselves.
		/// </summary>
		private object locker = new object();

		/// <summary>
		/// When false, Poll returns the cached state without talking to the device. SendCommand
		/// clears it for HOLD and sets it for any other command. Poll clears it when a note reaches
		/// escrow, and the poll thread sets it again once IdlingTime runs out.
		/// </summary>
		private bool NeedToSendPoll = true;
		/// <summary>
		/// Countdown measured in poll cycles. It is decremented while a note sits in escrow or the
		/// state repeats, and reset to 100 on every state change and by HoldBill.
		/// </summary>
		private int IdlingTime = 100;

		/// <summary>
		/// Protocol version byte read by Identify.
		/// </summary>
		private byte protocol;

		/// <summary>
		/// Baud rate used to open the port and stored into commands. It is 9600 unless a caller
		/// changes it.
		/// </summary>
		protected int BoundRate
		{
			get;
			set;
		}

		#endregion Variables And Properties

		#region Constructor

		/// <summary>
		/// Sets the same defaults that DisposeInternal restores, so a disposed instance can be
		/// opened again.
		/// </summary>
		public NVValidator()
		{
			eSSP = new SSPComms();
			keys = new SSP_KEYS();
			sspKey = new SSP_FULL_KEY();
			info = new SSP_COMMAND_INFO();

			BoundRate = 9600;

			cmd = new SSP_COMMAND()
			{
				BaudRate = BoundRate,
				EncryptionStatus = false
			};

			m_NumberOfChannels = 0;
			m_ValueMultiplier = 1;
			m_UnitType = '\u00FF';

			m_UnitDataList = new List<BillInfo>();

			//true, because event dispatching can be blocked validator's workflow
			m_CallEventsAsync = true;
			// Created by Open and joined by DisposeInternal.
			m_PollThread = null;
		}

		#endregion Constructor

		#region Properties

		public SSPComms SSPComms {
			get {
				return eSSP;
			}

			set {
				eSSP = value;
			}
		}

		public SSP_COMMAND_INFO InfoStructure {
			get {
				return info;
			}

			set {
				info = value;
			}
		}

		public string Firmware {
			get {
				return firmware;
			}
		}

		public string UnitType {
			get {
				switch (m_UnitType) {
					case '\0': return "Validator";
					case '\u0003': return "SMART Hopper";
					case '\u0006': return "SMART Payout";
					case '\u0007': return "NV11";
					default: return "Unknown Type";
				}
			}
		}


		public int NumberOfChannels {
			get {
				return m_NumberOfChannels;
			}

			set {
				m_NumberOfChannels = value;
			}
		}

		public int NumberOfNotesStacked {
			get {
				return m_NumStackedNotes;
			}

			set {
				m_NumStackedNotes = value;
			}
		}

		public int Multiplier {
			get {
				return m_ValueMultiplier;
			}

			set {
				m_ValueMultiplier = value;
			}
		}

		#endregion Properties

		#region Overriden methods

		/// <summary>
		/// Gets a part number.
		/// </summary>
		public override string PartNumber => $"ITL {UnitType}, Firmware: {Firmware}";

		/// <summary>
		/// Gets a protocol
		/// </summary>
		protected string Protocol => protocol.ToString();

		/// <summary>
		/// Gets a serial number.
		/// </summary>
		public override string SerialNumber => SerialNum;
		/// <summary>
		/// Gets an asset number.
		/// </summary>
		public override byte[] AssetNumber => new byte[14];

		/// <summary>
		/// Gets current state of the validator
		/// </summary>
		public override ValidatorState CurrentState
		{
			get
			{
				// Written by the poll thread after a detected change, and directly by Enable and
				// Disable.
				return _mValidatorCurState;
			}
		}

		/// <summary>
		/// MaxBillIndex property
		/// </summary>
		public override int MaxBillIndex => MaxTabSize - 1;

		/// <summary>
		/// Gets whether the port is open
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				// m_ComPort belongs to the base class and is replaced each time OpenComPort runs.
				return m_ComPort.IsOpen;
			}
		}
		/// <summary>
		/// Gets validator type.
		/// </summary>
		public override Validators ValidatorType => Validators.NV200v2;

		/// <summary>
		/// Gets port name
		/// </summary>
		public override string PortName
		{
			get
			{
				// While a port is open, reports the actual port name; otherwise reports the
				// configured name, which may still be "-1".
				if (m_ComPort.IsOpen)
					return m_ComPort.PortName;

				return m_PortName;
			}

			set
			{
				m_PortName = value;
			}
		}

		/// <summary>
		/// Synchronizes with the validator
		/// </summary>
		public bool SendSync()
		{
			// Returns false only when the transport fails. A listed error response throws from
			// CheckGenericResponses, and any other non-OK reply is ignored.
			lock (locker) {
				cmd.CommandData[0] = (byte)eSSPCommands.SYNC;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd))
					return false;

				CheckGenericResponses(cmd.ResponseData);
			}

			return true;
		}

		public void SetInhibits()
		{
			lock (locker) {
				// Builds its own command object from the port name and baud rate instead of using
				// cmd, so nothing in the shared buffer is touched.
				var d = new SSP_COMMAND()
				{
					BaudRate = BoundRate,
					ComPort = PortName,
				};  //serial port config

				d.CommandData[0] = (byte)eSSPCommands.SET_INHIBITS;
				// Two data bytes, each with every bit set, follow the command code, giving a
				// length of 3.
				d.CommandData[1] = 0xFF;
				d.CommandData[2] = 0xFF;
				d.CommandDataLength = 3;
				if (!SendCommand(d))
					return;

				CheckGenericResponses(d.ResponseData);
			}
		}

		/// <summary>
		/// Disables the validator from accepting notes
		/// </summary>
		public override void Disable()
		{
			lock (locker) {
				cmd.CommandData[0] = (byte)eSSPCommands.DISABLE;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd))
					return;

				CheckGenericResponses(cmd.ResponseData);
				// State changes only after the device replied. A transport failure returns with
				// the state unchanged, and an error reply throws before this line.
				_mValidatorCurState = ValidatorState.Disabled;
				return;
			}
		}

		/// <summary>
		/// Enables the validator to accept notes
		/// </summary>
		public override void Enable(bool bEscrow)
		{
			lock (locker) {
				cmd.CommandData[0] = (byte)eSSPCommands.ENABLE;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd)) {
					return;
				}

				CheckGenericResponses(cmd.ResponseData);
				// Marked Idling immediately. The poll thread later decides whether a reported
				// Disabled is shown as Idling.
				_mValidatorCurState = ValidatorState.Idling;
				return;
			}
		}

		/// <summary>
		/// Resets the validator
		/// </summary>
		public override void Reset()
		{
			lock (locker) {
				// RESET is wrapped between two SYNC commands; the inner calls reenter locker on
				// the same thread.
				SendSync();
				cmd.CommandData[0] = (byte)eSSPCommands.RESET;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd))
					return;

				CheckGenericResponses(cmd.ResponseData);
				SendSync();
				return;
			}
		}

		/// <summary>
		/// Set by StackBill and cleared when Poll sees a new note in escrow. While it is set,
		/// HoldBill does nothing, so no hold is sent for a note already being stacked.
		/// </summary>
		private bool _stackRequested;

		/// <summary>
		/// Stacks a bill currently in the validator's escrow
		/// </summary>
		public override void StackBill()
		{
			lock (locker) {
				// The flag is set before sending, so a failed send still blocks later holds for
				// this note.
				_stackRequested = true;
				// Stacking is requested by sending ENABLE again rather than a separate stack
				// command.
				cmd.CommandData[0] = (byte)eSSPCommands.ENABLE;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd))
					return;

				CheckGenericResponses(cmd.ResponseData);
				return;
			}
		}

		/// <summary>
		/// Returns a bill currently in the validator's escrow
		/// </summary>
		public override void ReturnBill()
		{
			lock (locker) {
				// Returns the escrowed note using REJECT_BANKNOTE. The outcome is seen later
				// through poll events.
				cmd.CommandData[0] = (byte)eSSPCommands.REJECT_BANKNOTE;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd))
					return;

				CheckGenericResponses(cmd.ResponseData);
				return;
			}
		}

		/// <summary>
		/// Holds for some seconds a bill that currently in the validator's escrow
		/// </summary>
		public override void HoldBill()
		{
			lock (locker) {
				if (_stackRequested)
					return;

				// Restarts the countdown, so polling resumes about 100 poll cycles after the hold.
				IdlingTime = 100;
				// SendCommand recognises HOLD and clears NeedToSendPoll, so the poll thread stops
				// querying the device during the hold.
				cmd.CommandData[0] = (byte)eSSPCommands.HOLD;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd)) {
					return;
				}

				CheckGenericResponses(cmd.ResponseData);
				return;
			}
		}

		#endregion overriden methods

		#region Additional Methods

		/// <summary>
		/// Sets the protocol version
		/// </summary>
		/// <param name="pVersion"></param>
		public void SetProtocolVersion(byte pVersion)
		{
			lock (locker) {
				cmd.CommandData[0] = (byte)eSSPCommands.SET_PROTOCOL_VERSION;
				cmd.CommandData[1] = pVersion;
				cmd.CommandDataLength = 2;
				// Neither the send result nor the reply is checked.
				SendCommand(cmd);
			}
		}

		/// <summary>
		/// Queries the reject code from validator
		/// </summary>
		public byte QueryRejection()
		{
			// Takes no lock of its own because Poll calls it while already holding locker. It
			// returns the byte after the status on OK. It returns 0 when sending fails or the
			// status is an unlisted non-OK code. Listed error codes throw.
			cmd.CommandData[0] = (byte)eSSPCommands.LAST_REJECT_CODE;
			cmd.CommandDataLength = 1;

			if (SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData)) {
				return cmd.ResponseData[1];
			}
			return 0;
		}

		#endregion Additional Methods

		#region SSP methods

		/// <summary>
		/// major function to negotiate the SSP keys with a slave.
		/// includes diffie hellman key exchange
		/// </summary>
		public bool NegotiateKeys()
		{
			lock (locker) {
				// Key exchange in four commands: SYNC, GENERATOR, MODULUS, then KEY_EXCHANGE. Each
				// value is sent as 8 bytes after the command code, least significant byte first.
				// For example, a generator of 0x0102 goes out as 02 01 00 00 00 00 00 00, giving a
				// length of 9. Only transport failures return false; replies are not checked.
				cmd.CommandData[0] = (byte)eSSPCommands.SYNC;
				cmd.CommandDataLength = 1;

				if (SendCommand(cmd) == false) {
					return false;
				}

				// Must run before the loops below read keys.Generator, keys.Modulus and
				// keys.HostInter.
				eSSP.InitiateSSPHostKeys(keys, cmd);

				cmd.CommandData[0] = (byte)eSSPCommands.GENERATOR;
				cmd.CommandDataLength = 9;

				for (byte i = 0; i < 8; i++) {
					cmd.CommandData[i + 1] = (byte)((keys.Generator >> (8 * i)) & 0xFF);
				}

				if (SendCommand(cmd) == false) {
					return false;
				}

				cmd.CommandData[0] = (byte)eSSPCommands.MODULUS;
				cmd.CommandDataLength = 9;

				for (byte i = 0; i < 8; i++) {
					cmd.CommandData[i + 1] = (byte)((keys.Modulus >> (8 * i)) & 0xFF);
				}

				if (SendCommand(cmd) == false) {
					return false;
				}

				cmd.CommandData[0] = (byte)eSSPCommands.KEY_EXCHANGE;
				cmd.CommandDataLength = 9;

				for (byte i = 0; i < 8; i++) {
					cmd.CommandData[i + 1] = (byte)((keys.HostInter >> (8 * i)) & 0xFF);
				}

				if (SendCommand(cmd) == false) {
					return false;
				}

				// Cleared first because the loop adds into it. Reply bytes 1 to 8 are read least
				// significant first, mirroring how the host values were sent.
				keys.SlaveInterKey = 0;

				for (byte i = 0; i < 8; i++) {
					keys.SlaveInterKey += (ulong)cmd.ResponseData[1 + i] << (8 * i);
				}

				// generate the host random, host int key
				eSSP.CreateSSPHostEncryptionKey(keys);

				// set up the key management structure
				cmd.Key.FixedKey = 0x0123456701234567;
				// From here on cmd.Key carries both the fixed and the negotiated parts for later
				// commands.
				cmd.Key.VariableKey = keys.KeyHost;
			}

			return true;
		}
		#endregion

		#region Procedures

		/// <summary>
		/// Checks the validator's info
		/// </summary>
		public override bool Identify()
		{
			// Parses the setup reply at fixed offsets, where n is the channel count. Byte 1 is the
			// unit type and bytes 2 to 5 are the firmware. Byte 12 is n. The multiplier is at
			// 13+2n to 15+2n and the protocol byte at 16+2n. For example, with n = 7 the
			// multiplier comes from bytes 27, 28 and 29 and the protocol from byte 30. No lock is
			// taken here; Detect calls this while holding only m_ComPort.
			cmd.CommandData[0] = (byte)eSSPCommands.SETUP_REQUEST;
			cmd.CommandDataLength = 1;

			if (SendCommand(cmd) == false) {
				return false;
			}

			int i = 1;
			byte UType;
			UType = cmd.ResponseData[i]; i++;

			// Only unit type 0 is accepted. Any other value makes Detect reject the port, so after
			// success m_UnitType is always 0.
			if (UType != 0)
				return false;

			m_UnitType = (char)UType;

			firmware = string.Empty;

			// Trace: i=2 and i=3 append two characters, a dot is appended when i reaches 4, then
			// i=4 and i=5 append two more, giving "ab.cd" from bytes 2 to 5.
			while (i <= 5) {
				firmware += (char)cmd.ResponseData[i]; i++;
				if (i == 4)
					firmware += ".";
			}

			i = 12;

			int ccount = cmd.ResponseData[i++];
			m_NumberOfChannels = ccount;

			i = 13 + m_NumberOfChannels * 2;

			m_ValueMultiplier = cmd.ResponseData[i + 2];
			// Big-endian: the byte at i is shifted by 16, i+1 by 8, and i+2 is added as is. For
			// example, bytes 00 00 64 give 100.
			m_ValueMultiplier += cmd.ResponseData[i + 1] << 8;
			m_ValueMultiplier += cmd.ResponseData[i + 0] << 16;

			i = 16 + m_NumberOfChannels * 2;

			protocol = cmd.ResponseData[i]; i++;

			i = 17 + m_NumberOfChannels * 2;
			int i_end = 17 + m_NumberOfChannels * 5;
			int i2 = 0;
			byte[] ca = new byte[3 * m_NumberOfChannels];

			while (i < i_end) {
				ca[i2] = cmd.ResponseData[i]; i++;
				ca[i2] = cmd.ResponseData[i]; i++;
				ca[i2] = cmd.ResponseData[i]; i++;
			}

			i = i_end;
			i_end = 17 + m_NumberOfChannels * 9;

			int val = 0;
			i2 = 0;
			int[] valArray = new int[m_NumberOfChannels];

			for (; i < i_end; i += 4) {
				val = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i);
				valArray[i2] = val;
			}

			// The table is rebuilt with NumberOfChannels+1 entries, all enabled and in rubles.
			// Each denomination comes from GetCurrencyValue(j), not from the reply. For example, 3
			// channels give entries 0 to 3 with values 0, 1, 2 and 5.
			m_UnitDataList.Clear();

			for (byte j = 0; j <= m_NumberOfChannels; j++) {
				var item = new BillInfo {
					BEnabled = true,
					ValidatorCurrency = ValidatorCurrency.RUB,
					UlDenomination = (ulong)GetCurrencyValue(j),
				};
				m_UnitDataList.Add(item);

			}


			return true;
		}
		/// <summary>
		/// Fixed mapping from channel index to denomination. Index 0 and anything above 9 give 0.
		/// </summary>
		private static int GetCurrencyValue(int curr)
		{
			switch (curr) {
				case 0: return 0;
				case 1: return 1;
				case 2: return 2;
				case 3: return 5;
				case 4: return 10;
				case 5: return 20;
				case 6: return 50;
				case 7: return 100;
				case 8: return 200;
				case 9: return 500;
				default: return 0;
			}

		}

		/// <summary>
		/// Interprets some generic responses
		/// </summary>
		/// <param name="ResponseData"></param>

		private static bool CheckGenericResponses(byte[] ResponseData)
		{
			// Returns true only for OK. Each listed error code is logged and throws
			// COMMAND_PROCESSING_ERROR. Any other code returns false, which most callers ignore.
			if (ResponseData[0] == (byte)eSSPResponses.OK)
				return true;

			switch (ResponseData[0]) {
				case (byte)eSSPResponses.BUSY:
					// A BUSY reply with sub-code 3 is logged as busy, and any other sub-code is
					// logged with its hex value. Both throw the same exception.
					if (ResponseData[1] == 3)
						log.Error("Validator has responded with \"Busy\", command cannot be processed at this time");
					else
						log.Error("Command response is CANNOT PROCESS COMMAND, error code - 0x{0}", BitConverter.ToString(ResponseData, 1, 1));
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.FAIL:
					log.Error("Command response is FAIL");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.KEY_NOT_SET:
					log.Error("Command response is KEY NOT SET, Validator requires encryption on this command or there is a problem with the encryption on this request");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.PARAM_OUT_OF_RANGE:
					log.Error("Command response is PARAM OUT OF RANGE");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.SOFTWARE_ERROR:
					log.Error("Command response is SOFTWARE ERROR");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.UNKNOWN:
					log.Error("Command response is UNKNOWN");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);

				case (byte)eSSPResponses.WRONG_PARAMS:
					log.Error("Command response is WRONG PARAMETERS");
					throw new ValidatorException(ValidatorStatusCode.COMMAND_PROCESSING_ERROR);
			}

			return false;
		}

		/// <summary>
		/// Sends a single commands to the slave
		/// makes sure an echo is received
		/// </summary>
		/// <param name="cmd"></param>


		public bool SendCommand(SSP_COMMAND cmd)
		{
			lock (locker) {
				// Every send updates the poll flag: HOLD pauses polling and any other command,
				// including POLL itself, re-enables it.
				NeedToSendPoll = cmd.CommandData[0] != (byte)eSSPCommands.HOLD;
				// False only when the transport reports failure. The reply status is left for
				// callers to inspect.
				if (!eSSP.SSPSendCommand(cmd, info)) {
					log.Error("Sending command failed Port status: {0}", cmd.ResponseStatus);
					return false;
				}
			}

			return true;
		}
		#endregion Procedures

		#region public methods

		/// <summary>
		/// Opens port and starts poll thread
		/// </summary>
		public override void Open()
		{
			// Does nothing if a port is already open. Detect throws DETECT_FAILED when no device
			// is found, so the thread is then never started.
			if (IsOpen)
				return;

			Detect();

			m_PollThread = new Thread(PollThreadProc) {
				Name = "NVValidator"
			};
			// SetApartmentState is only supported on Windows, so other platforms start the thread
			// with the default apartment.
			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
				m_PollThread.SetApartmentState(ApartmentState.STA);

			m_PollThread.Start();
		}

		/// <summary>
		/// Determines whether the specified bill index is supported.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>
		/// Returns a boolean value indicating whether the specified
		/// bill index is supported.
		/// </returns>
		public override bool IsBillSupported(int index)
		{
			// True for any index below the table size, which is NumberOfChannels+1 after Identify.
			return (m_UnitDataList.Count > index);
		}

		/// <summary>
		/// Returns the bill info at a specific bill index (if supported).
		/// </summary>
		/// <returns>BillInfo object for the selected bill index.</returns>
		public override BillInfo GetBillInfo(int index)
		{
			if (index >= m_UnitDataList.Count)
				return null;

			return m_UnitDataList[index];
		}

		/// <summary>
		/// Gets the bill info at a specific denomination (if supported).
		/// </summary>
		/// <param name="ulDenom">The ul denom.</param>
		/// <returns>
		/// BillInfo object for the selected denomination.
		/// </returns>
		public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
		{
			// Only values from 1 that appear in the table are searched, and the first entry with
			// that denomination is returned. Anything else gives an empty BillInfo instead of null.
			if (ulDenom >= 1 && m_UnitDataList.Any(d => d.UlDenomination == ulDenom)) {
				return m_UnitDataList.FirstOrDefault(d => d.UlDenomination == ulDenom);
			}
			return new BillInfo();
		}

		/// <summary>
		/// Gets a reject code description.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public override string GetRejectCodeDescr(ValidatorRejectCode code)
		{
			return null;
		}
		/// <summary>
		/// Gets the failure code description.
		/// </summary>
		public override string GetFailureCodeDescr(ValidatorFailureCode code)
		{
			return null;
		}

		/// <summary>
		/// Gets the bill index for a denomination.
		/// </summary>
		/// <param name="ulDenom">The ul denom.</param>
		/// <param name="validatorCurrency">The validator currency.</param>
		/// <returns>
		/// Bill Index for the specified denomination.
		/// </returns>
		public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
		{
			if (ulDenom >= 1) {
				// FindIndex also yields -1 when no entry matches.
				return m_UnitDataList.FindIndex(o => o.UlDenomination == ulDenom);
			}

			return -1;
		}

		/// <summary>
		/// Gets the validator's currency for a specified country code.
		/// This unit always returns rubles.
		/// </summary>
		/// <param name="countryCode">The country code.</param>
		/// <returns>
		/// ValidatorCurrency object for that specified currency.
		/// </returns>
		public override ValidatorCurrency GetCurrency(char[] countryCode)
		{
			return ValidatorCurrency.RUB;
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Polls the validator for the current state and any data it has
		/// </summary>
		/// <param name="validatorState"></param>
		/// <param name="data"></param>
		public override void Poll(ref ValidatorState validatorState, ref byte data)
		{
			lock (locker) {
				// The cached state is reported first, so a skipped poll still returns something
				// meaningful.
				validatorState = CurrentState;

				// While a hold or escrow is pending, no POLL is sent.
				if (!NeedToSendPoll)
					return;

				cmd.CommandData[0] = (byte)eSSPCommands.POLL;
				cmd.CommandDataLength = 1;

				if (!SendCommand(cmd)) {
					// Throwing lets the poll thread count consecutive failures toward a reconnect.
					throw new ValidatorException(ValidatorStatusCode.COMMUNICATION_ERROR);
				}
				// Walks every event byte after the status. Some events consume the following data
				// byte through i++. Later events overwrite validatorState and data, so the last
				// one wins, except Reset, which returns at once.
				for (byte i = 1; i < cmd.ResponseDataLength; i++) {
					switch (cmd.ResponseData[i]) {
						case (byte)eSSPResponses.SlaveReset:     // reset
							continue;

						case (byte)eSSPResponses.ReadSpecial:
							continue;

						case (byte)eSSPResponses.OK:     // OK, do nothing
							continue;

						case (byte)eSSPResponses.Reset:     // reset
							validatorState = ValidatorState.Initializing;
							return;

						case (byte)eSSPResponses.READ: // note is being read
							// A non-zero channel means the note is in escrow: polling pauses, the
							// stack request is cleared and data holds the channel. A zero means
							// the note is still being read, and its data byte is skipped.
							if (cmd.ResponseData[i + 1] > 0) {
								data = cmd.ResponseData[i + 1];
								NeedToSendPoll = false;
								_stackRequested = false;
								validatorState = ValidatorState.EscrowBill;
							} else {
								i++;
								validatorState = ValidatorState.AcceptingBill;
							}
							continue;
						case (byte)eSSPResponses.CREDIT: // note credited
							// The channel byte is consumed and the stacked-notes counter is
							// incremented.
							data = cmd.ResponseData[i + 1];
							NumberOfNotesStacked++;
							i++;
							continue;

						case (byte)eSSPResponses.REJECTING: // note rejecting
							if (cmd.ResponseData[i + 1] > 0) {
								data = cmd.ResponseData[i + 1];
								validatorState = ValidatorState.ReturningBill;
							} else {
								// QueryRejection sends another command through the same cmd
								// buffer, so the poll reply is kept and restored around it.
								var pollResponse = (byte[])cmd.ResponseData.Clone();
								var pollResponseLength = cmd.ResponseDataLength;
								data = QueryRejection();
								Array.Copy(pollResponse, cmd.ResponseData, pollResponse.Length);
								cmd.ResponseDataLength = pollResponseLength;
								validatorState = ValidatorState.RejectingBill;
							}
							continue;

						case (byte)eSSPResponses.REJECTED: // note rejected
							validatorState = ValidatorState.BillReturned;
							continue;

						case (byte)eSSPResponses.STACKING: // note stacking
							validatorState = ValidatorState.StackingBill;
							continue;

						case (byte)eSSPResponses.SAFE_NOTEJAM: // safe note jam
							validatorState = ValidatorState.StackerJammed;
							continue;

						case (byte)eSSPResponses.STACKED: // note stacked
							if (cmd.ResponseData[i + 1] > 0) {
								data = cmd.ResponseData[i + 1];
								validatorState = ValidatorState.BillStacked;
							}
							continue;
						case (byte)eSSPResponses.SAFE_NOTEJAM_UNSAFE: // unsafe note jam
							validatorState = ValidatorState.BillJammed;
							continue;

						case (byte)eSSPResponses.DISABLED: // unit disabled
							validatorState = ValidatorState.Disabled;
							continue;

						case (byte)eSSPResponses.FRAUD_ATTEMPT: // fraud attempt
							validatorState = ValidatorState.Cheated;
							// Fraud is followed by one data byte, which is skipped.
							i++;
							continue;

						case (byte)eSSPResponses.STACKER_FULL: //stacker full
							validatorState = ValidatorState.CassetteFull;
							continue;

						case (byte)eSSPResponses.COMMAND_RECYCLING:
							data = cmd.ResponseData[i + 1];
							validatorState = ValidatorState.ReturningBill;
							i++;
							continue;

						case (byte)eSSPResponses.DROP_CASSETTE_FULL:
							// Skips its data byte and leaves the state unchanged.
							i++;
							continue;

						case (byte)eSSPResponses.DROP_CASSETTE_REMOVED:
							validatorState = ValidatorState.CassetteRemoved;
							continue;

						default: // unknown response
							continue;
					}
				}
			}
		}
		/// <summary>
		/// Detects the port on which validator is attached
		/// </summary>
		public override void Detect()
		{
			// Closes any open port first. With no configured port ("-1" or empty), it tries each
			// available port that the port manager lets it reserve. A port counts only when
			// NegotiateKeys and Identify both succeed; that port is then reset, its inhibits are
			// set and its name is stored. On a mismatch or exception the port is closed and
			// released before the next one is tried.
			lock (m_ComPort) {
				ClosePort();
				if (PortName.Equals("-1") || string.IsNullOrEmpty(PortName)) {
					var ports = Utilities.SerialPortManager.AvaliablePorts;
					foreach (var port in ports) {
						if (Utilities.SerialPortManager.ReservePort(port)) {
							try {
								OpenComPort(port, BoundRate);
								cmd.ComPort = port;
								// Waits one second after opening before the first command.
								Thread.Sleep(1000);

								if (NegotiateKeys() && Identify()) {
									Reset();
									SetInhibits();
									m_PortName = port;
									break;
								} else {
									ClosePort();
									Utilities.SerialPortManager.ReleasePort(port);
								}
							} catch {
								ClosePort();
								Utilities.SerialPortManager.ReleasePort(port);
							}
						}
					}
				} else if (Utilities.SerialPortManager.ReservePort(PortName)) {
					try {
						// On the configured-port path the port is opened only once reserved.
						OpenComPort(PortName, BoundRate);
						cmd.ComPort = PortName;
						Thread.Sleep(1000);
						if (NegotiateKeys() && Identify()) {
							Reset();
							SetInhibits();
						} else {
							ClosePort();
							Utilities.SerialPortManager.ReleasePort(PortName);
						}
					} catch {
						ClosePort();
						Utilities.SerialPortManager.ReleasePort(PortName);
					}
				}

				// Success is judged only by whether a port remains open, since every failure path
				// closes it.
				if (!IsOpen)
					throw new ValidatorException(ValidatorStatusCode.DETECT_FAILED);
			}
		}
		/// <summary>
		/// Opens the port and sets up the validator
		/// for accepting bills
		/// </summary>
		/// <param name="portName"></param>
		/// <param name="boundRate"></param>
		public bool OpenComPort(string portName, int boundRate)
		{
			lock (m_ComPort) {
				ClosePort();

				// OpenSSPComPort returns the opened port through out, replacing the base class
				// m_ComPort.
				if (!eSSP.OpenSSPComPort(portName, boundRate, out m_ComPort))
					return false;

				return true;
			}
		}
		#endregion //protected functions

		#region protected methods
		protected override void DisposeInternal()
		{
			// Only when a poll thread was started, signals the exit event, waits for the poll
			// thread to finish its cycle, then resets the event so a later Open can poll again.
			if (m_PollThread != null) {
				m_ExitEvent.Set();
				m_PollThread.Join();
				m_ExitEvent.Reset();
			}

			ClosePort();
			Utilities.SerialPortManager.ReleasePort(PortName);

			// Restores the constructor defaults, including a fresh command buffer without keys, so
			// the next Detect renegotiates from scratch.
			eSSP = new SSPComms();
			keys = new SSP_KEYS();
			sspKey = new SSP_FULL_KEY();
			info = new SSP_COMMAND_INFO();

			BoundRate = 9600;

			cmd = new SSP_COMMAND()
			{
				BaudRate = BoundRate,
				EncryptionStatus = false
			};

			m_NumberOfChannels = 0;
			m_ValueMultiplier = 1;
			m_UnitType = '\u00FF';

			m_UnitDataList = new List<BillInfo>();

			//true, because event dispatching can be async
			m_CallEventsAsync = true;
			m_PollThread = null;
		}
		public override void OnInitializing()
		{
			// Inhibits are resent before base handling whenever initialization is reported,
			// including after recovery from an error.
			SetInhibits();
			base.OnInitializing();
		}
		/// <summary>
		/// Initializes the bill table;
		/// This call is not required for validators;
		/// This call is useful for dispensers.
		/// </summary>
		public override void InitializeBillTable()
		{
		}

		/// <summary>
		/// Updates the bill table;
		/// This call is not required for validators;
		/// This call is useful for dispensers.
		/// </summary>
		public override void UpdateBillTable()
		{
		}
		#endregion //overriden functions

		#region private methods
		/// <summary>
		/// Background loop. Each cycle waits up to 100 ms on the exit event, then under locker
		/// polls, and then raises at most one event, only when the state or data differs from the
		/// last published pair.
		/// </summary>
		private void PollThreadProc()
		{
			int errCount = 0;
			BillInfo info = new BillInfo();
			bool setError = false;
			bool setErrCopy = false;

			ValidatorState thisStatePrev = ValidatorState.PowerUp;
			byte dataPrev = 0;

			while (true) {
				// The wait happens outside the lock, so commands from other threads run between
				// cycles.
				if (m_ExitEvent.WaitOne(100, false))
					break;

				lock (locker) {

					ValidatorState validatorState = ValidatorState.PowerUp;
					byte data = 0;

					try {
						Poll(ref validatorState, ref data);
						// Any successful poll clears both the failure count and the error flag.
						errCount = 0;
						setError = false;
					} catch {
						errCount++;
					}
					// Reached on the 11th consecutive failure. The port is reopened and the unit
					// reset. If that throws, the error flag is set and recovery is retried on the
					// next failure.
					if (errCount > 10) {
						try {
							if (!OpenComPort(PortName, BoundRate))
								throw new ValidatorException(ValidatorStatusCode.COMMUNICATION_ERROR);
							Reset();
							errCount = 0;
						} catch {
							setError = true;
						}
					}

					// The error event fires once, on the transition into error, because setErrCopy
					// holds the previous cycle's flag.
					if (setError && setError != setErrCopy) {
						var argsErr = new ValidatorErrorEventArgs();

						// When asynchronous, events are posted through m_AsyncOperation instead of
						// running on the poll thread while it holds locker.
						if (m_CallEventsAsync) {
							m_AsyncOperation.Post(m_OnValidatorErrorCallback, argsErr);
						} else {
							OnValidatorError(argsErr);
						}
					}

					// On leaving the error state while the device reports Disabled, initialization
					// is raised so OnInitializing resends inhibits.
					if (setError == false && setError != setErrCopy && validatorState == ValidatorState.Disabled) {
						if (m_CallEventsAsync) {
							m_AsyncOperation.Post(m_OnInitializingCallback, null);
						} else {
							OnInitializing();
						}
					}

					setErrCopy = setError;

					// Counts down while escrow persists or the state repeats. At zero, polling
					// resumes. At one cycle per roughly 100 ms wait, 100 cycles is about ten
					// seconds.
					if (validatorState == ValidatorState.EscrowBill || validatorState == thisStatePrev) {
						IdlingTime--;
						if (IdlingTime <= 0)
							NeedToSendPoll = true;
					}

					// Disabled reported while the driver is Idling, or a repeated Returned or
					// Stacked, is shown as Idling so it is not announced again.
					if (CurrentState == ValidatorState.Idling && validatorState == ValidatorState.Disabled
						|| thisStatePrev == validatorState && (validatorState == ValidatorState.BillReturned || validatorState == ValidatorState.BillStacked)) {
						validatorState = ValidatorState.Idling;
					}
					// A repeated state is ignored when its data matches or is 0. For example, two
					// StackingBill polls with data 0 raise only one event.
					if (validatorState == thisStatePrev) {
						if (data == dataPrev
							|| data == 0) {
							continue;
						}
					}
					thisStatePrev = validatorState;
					dataPrev = data;

					// The poll thread publishes CurrentState only here, after a change has been
					// confirmed.
					_mValidatorCurState = validatorState;
					IdlingTime = 100;
					if (validatorState == ValidatorState.StackingBill) {
						// Looks up the channel by index. A channel missing from the table turns
						// stacking into BillReturned; otherwise info is kept for the stacked
						// event.
						info = GetBillInfo(data);
						if (info == null) {
							validatorState = ValidatorState.BillReturned;
						}
					}

					switch (validatorState) {
						case ValidatorState.PowerUp:
							var powerUpArgs = new PowerUpEventArgs(false, false);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpArgs);
							} else {
								OnPowerUp(powerUpArgs);
							}
							break;

						case ValidatorState.PowerUpWithBillacceptor:
							var powerUpWithBillInValidatorArgs = new PowerUpEventArgs(true, false);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpWithBillInValidatorArgs);
							} else {
								OnPowerUp(powerUpWithBillInValidatorArgs);
							}
							break;

						case ValidatorState.PowerUpWithBillStacker:
							var powerUpWithBillInStackerArgs = new PowerUpEventArgs(false, true);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnPowerUpCallback, powerUpWithBillInStackerArgs);
							} else {
								OnPowerUp(powerUpWithBillInStackerArgs);
							}
							break;

						case ValidatorState.Initializing:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnInitializingCallback, null);
							} else {
								OnInitializing();
							}
							break;

						case ValidatorState.Idling:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnIdlingCallback, null);
							} else {
								OnIdling();
							}
							break;

						case ValidatorState.AcceptingBill:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
							} else {
								OnAcceptingBill();
							}
							break;

						case ValidatorState.AcceptedBill:
							break;

						case ValidatorState.EscrowBill:
							// An unknown channel still raises escrow, with an empty BillInfo.
							var escrowBillInfo = GetBillInfo(data) ?? new BillInfo();
							var escrowArgs = new EscrowBillEventArgs(escrowBillInfo.UlDenomination, escrowBillInfo.ValidatorCurrency);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnEscrowBillCallback, escrowArgs);
							} else {
								OnEscrowBill(escrowArgs);
							}
							break;

						case ValidatorState.StackingBill:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnStackingBillCallback, null);
							} else {
								OnStackingBill();
							}
							break;

						case ValidatorState.BillStacked:
							// Uses the current channel first, then the info saved while stacking,
							// then an empty BillInfo. info is cleared afterwards so it is not
							// reused for the next note.
							var stackedBillInfo = GetBillInfo(data) ?? info ?? new BillInfo();
							var stackedArgs = new BillStackedEventArgs(stackedBillInfo.UlDenomination, stackedBillInfo.ValidatorCurrency);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnBillStackedCallback, stackedArgs);
							} else {
								OnBillStacked(stackedArgs);
							}
							info = null;
							break;

						case ValidatorState.ReturningBill:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnReturningBillCallback, null);
							} else {
								OnReturningBill();
							}
							break;

						case ValidatorState.BillReturned:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
							} else {
								OnBillReturned();
							}
							break;

						case ValidatorState.Disabled:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnDisabledCallback, null);
							} else {
								OnDisabled();
							}
							break;

						case ValidatorState.Holding:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
							} else {
								OnHoldingBill();
							}
							break;

						case ValidatorState.Busy:
							// The busy value is data times 100; for example, data 5 gives 500.
							var busyArgs = new BusyEventArgs((ulong)(data * 100));
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnBusyCallback, busyArgs);
							} else {
								OnBusy(busyArgs);
							}
							break;

						case ValidatorState.RejectingBill:
							// The reject byte from the poll or from QueryRejection is cast
							// directly to the reject code.
							var code = (ValidatorRejectCode)data;

							var rejectArgs = new RejectingBillEventArgs(code);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnRejectingBillCallback, rejectArgs);
							} else {
								OnRejectingBill(rejectArgs);
							}
							break;
						case ValidatorState.CassetteFull:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
							} else {
								OnCassetteFull();
							}
							break;

						case ValidatorState.CassetteRemoved:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
							} else {
								OnCassetteRemoved();
							}
							break;

						case ValidatorState.BillJammed:
							var billJammedArgs = new BillJammedEventArgs(true, false);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnBillJammedCallback, billJammedArgs);
							} else {
								OnBillJammed(billJammedArgs);
							}
							break;

						case ValidatorState.StackerJammed:
							var stackerJammedArgs = new BillJammedEventArgs(false, true);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnBillJammedCallback, stackerJammedArgs);
							} else {
								OnBillJammed(stackerJammedArgs);
							}
							break;

						case ValidatorState.Cheated:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnCheatedCallback, null);
							} else {
								OnCheated();
							}
							break;

						case ValidatorState.Paused:
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnPauseCallback, null);
							} else {
								OnPause();
							}
							break;

						case ValidatorState.Failure:
							var failureArgs = new FailureEventArgs((ValidatorFailureCode)data);
							if (m_CallEventsAsync) {
								m_AsyncOperation.Post(m_OnFailureCallback, failureArgs);
							} else {
								OnFailure(failureArgs);
							}
							break;
					}
				}
			}
		}
		#endregion
		#region snippet
		/// <summary>
		/// Class-wide Serilog logger tagged with this type, used by CheckGenericResponses and
		/// SendCommand.
		/// </summary>
		static readonly Serilog.ILogger log = Serilog.Log.ForContext<NVValidator>();
		#endregion
	}
}
