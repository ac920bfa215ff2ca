/*
 * Drives a note acceptor that can also store and pay notes back out. It talks to the unit over a
 * serial port through the SSPComms object and turns the unit's replies into ValidatorState events
 * for the kiosk. Open calls Detect, which opens a port, negotiates keys, identifies the unit and
 * runs Reset and Setup; Open then starts a background thread that polls about every 300 ms and
 * raises events from PollThreadProc. Every command is built in the single shared cmd buffer and
 * sent through SendCommand under the static locker, so writing cmd.CommandData, sending and
 * reading cmd.ResponseData must not interleave across threads. Payout commands set
 * cmd.EncryptionStatus, which SendCommand clears after each send, and CheckGenericResponses throws
 * ValidatorException on the known failure replies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Runtime.InteropServices;

using Serilog;
using ILogger = Serilog.ILogger;

using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Garvifen.BusinessObjects;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITLPayout
{
    using Interfaces.CashValidator.Enums;
    using Interfaces.CashValidator.Events;
    using Interfaces.CashValidator.Objects;
    using Galdelin.Kiosk.Interfaces.Exceptions;
    using Utilities;
    using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

	/// <summary>
	/// Implementations of validator with enabled smart payout functions.
	/// Validators: 
	/// NV9 USB SMART Payout;
	/// NV11 SMART Payout Stacker;
	/// NV4000 SMART Hybrid Note Recycler, etc
	/// </summary>
	public class PayoutValidator : BaseValidator
	{
		/// <summary>
		/// Serilog logger tagged with this class as its source context. It records failed sends,
		/// failure response codes and each state the poll loop decides to report.
		/// </summary>
		private static readonly ILogger log = Log.ForContext<PayoutValidator>();

        /// <summary>
        /// Static, so one lock is shared by every PayoutValidator instance in the process. It
        /// guards the shared cmd buffer, where command bytes are written, sent and the reply is
        /// read back; those steps must not interleave with another thread. Monitor locks are
        /// reentrant, so methods that already hold it can call others that take it again without
        /// deadlocking, as when Reset calls SendSync or Poll calls SendCommand.
        /// </summary>
        private static object locker = new object();

        #region Variables
        // eSSP object
        private SSPComms eSSP;

        // Encryption keys
        private SSP_KEYS keys;

        // Command parameters 
        private SSP_COMMAND cmd;

        // SSP comms encryption key
        private SSP_FULL_KEY sspKey;
        
        // SSP communication command parameters
        private SSP_COMMAND_INFO info;

        // Validator Port Name.
        // Default "-1" indicates a request to the validator objects
        // to find an available port on their own 
        private string portName = "-1";
        
        //Validator type
        private char m_UnitType;
        
        // User firmware version
        private string firmware = string.Empty;
        
        // stacked notes
        private int m_NumStackedNotes;

        // Count of channels
        private int m_NumberOfChannels;

        // Value multiplier
        private int m_ValueMultiplier;

        // NoteUnitData structure
        private List<BillInfo> m_UnitDataList;

        // Denom channel list
        private Dictionary<int, int> m_denomChanels;

        // variable used internally only
        private bool NeedToSendPoll = true;

        // variable used internally
        private bool _stackRequested = false;

        // actual protocol version used
        private byte protocol = 0;

        /// <summary>
        /// Get the part number of the connected device
        /// </summary>
        protected string PartNum
        {
            get;
            set;
        }

        /// <summary>
        /// Get the serial number of the connected device
        /// </summary>
        protected string SerialNum
        {
            get;
            set;
        }

        /// <summary>
        /// Get the maximum number of bytes in the internal bill table
        /// </summary>
        protected int MaxTabSize
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets bound rate
        /// </summary>
        protected int BoundRate
        {
            get;
            set;
        }

        //Payout validator unit types
        private readonly byte[] _payoutUnitTypes = {
            0x06, //SMART Payout
            0x12  //SH NV4000
        };

        //Idle count before setting validator to proper state 
        private int IdlingTime = 100;

        //Allow states for times two
        private ValidatorState[] AllowMultiStates = new ValidatorState[] { ValidatorState.LastBillTransferedToStacker };

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor initialize parameters
        /// </summary>
        public PayoutValidator()
        {
            // Initialise the SSP objects
            eSSP = new SSPComms();
            // The SSP helper objects are created once here and again in DisposeInternal.
            // NegotiateKeys fills keys and copies the negotiated host key into cmd.Key.
            keys = new SSP_KEYS();
            sspKey = new SSP_FULL_KEY();
            info = new SSP_COMMAND_INFO();

            // 9600 is the only baud rate this class uses. It goes into cmd here and into every
            // OpenComPort call from Reset, Detect and the poll thread's recovery path.
            BoundRate = 9600;
            // Initialise the variables for the main SSP command
            cmd = new SSP_COMMAND
            {
                BaudRate = BoundRate,
                EncryptionStatus = false
            };
            m_NumberOfChannels = 0;
            m_ValueMultiplier = 1;
            // UnitType does not map 0xff. Until Identify stores a real unit type, UnitType reports
            // "Unknown Type" and PayoutChannels falls back to the channel count.
            m_UnitType = (char)0xff;
            m_UnitDataList = new List<BillInfo>();
            m_denomChanels = new Dictionary<int, int>();

            // With this true, every event is posted through m_AsyncOperation instead of being
            // raised directly on the poll thread. The constructor and DisposeInternal both set it,
            // and nothing in this class clears it.
            m_CallEventsAsync = true;
            m_PollThread = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get a handle to the eSSPComms object that is used for communicating
        /// with the validator
        /// </summary>
        public SSPComms SSPComms
        {
            get
            {
                return eSSP;
            }
            set
            {
                eSSP = value;
            }
        }

        /// <summary>
        /// Get a handle to the SSP_COMMAND_INFO structure that is used for the actual communication 
        /// to the NV9, NV10, BV20 or BV50
        /// </summary>
        public SSP_COMMAND_INFO InfoStructure
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }

        /// <summary>
        /// Get the Firmware version
        /// </summary>
        public string Firmware
        {
            get
            {
                return firmware;
            }
        }

        /// <summary>
        /// Gets a description of the type of unit that is connected
        /// - Validator
        /// - SMART Hopper
        /// - SMART Payout
        /// - NV11
        /// - NV4000
        /// - Unknown Type
        /// </summary>
        public string UnitType
        {
            get
            {
                // m_UnitType holds the unit type byte that Identify read from byte 1 of its reply.
                // Identify accepts only 0x06 and 0x12, and otherwise the field keeps 0xff, so in
                // practice only those two branches and the default are reached.
                switch (m_UnitType)
                {
                    case (char)0x00:
                        return "Validator";
                    case (char)0x03:
                        return "SMART Hopper";
                    case (char)0x06:
                        return "SMART Payout";
                    case (char)0x07:
                        return "NV11";
                    case (char)0x12:
                        return "NV4000";
                    default:
                        return "Unknown Type";
                }
            }
        }

        /// <summary>
        /// Number of channels for bills available to validator
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                return m_NumberOfChannels;
            }
            set
            {
                m_NumberOfChannels = value;
            }
        }

        /// <summary>
        /// Gets the number of notes that have been stecved on the device
        /// </summary>
        public int NumberOfNotesStacked
        {
            get
            {
                return m_NumStackedNotes;
            }
            set
            {
                m_NumStackedNotes = value;
            }
        }

        /// <summary>
        /// gets the value multiplier - multiply the value by this number to get the actual value
        /// </summary>
        /// <returns>The value multiplier</returns>
        public int Multiplier
        {
            get
            {
                return m_ValueMultiplier;
            }
            set
            {
                m_ValueMultiplier = value;
            }
        }

        /// <summary>
        /// gets the part number of the device - If banknote validator only
        /// </summary>
        /// <returns>The part number</returns>
        public override string PartNumber
        {
            // Built on each call from UnitType and the firmware text Identify assembled. Before
            // identification both parts are defaults: "Unknown Type" and an empty firmware string.
            get { return string.Format("ITL {0}, Firmware: {1}", UnitType, Firmware); }
        }

        /// <summary>
        /// Get the protocol version
        /// </summary>
        protected string Protocol
        {
            get
            {
                // Decimal text of the protocol byte Identify read; a stored 8 gives "8". It is "0"
                // until Identify runs.
                return protocol.ToString();
            }
        }

        /// <summary>
        /// gets the serial number of the validator
        /// </summary>
        /// <returns>integer serial number</returns>
        public override string SerialNumber
        {
            get { return SerialNum; }
        }

        /// <summary>
        /// gets the asset number of the validator
        /// </summary>
        /// <returns>integer asset number</returns>
        public override byte[] AssetNumber
        {
            // Returns a new zero-filled 14-byte array on every call; this class never reads an
            // asset number from the unit.
            get { return new byte[14]; }
        }

        /// <summary>
        /// Stores the current State the Validator is in
        /// </summary>
        /// <returns>The Current State</returns>
        public override ValidatorState CurrentState
        {
            // _mValidatorCurState is written by Enable, Disable and the poll loop. This is the
            // last state recorded locally, not the result of a fresh query to the unit.
            get { return _mValidatorCurState; }
        }

        /// <summary>
        /// Get the maximum number of bytes in the internal bill table
        /// </summary>
        public override int MaxBillIndex
        {
            get { return MaxTabSize - 1; }
        }
        /// <summary>
        /// Returns true if the com port is open
        /// </summary>
        public override bool IsOpen
        {
            // Null-tolerant: false when no port object exists yet as well as when the port is
            // closed.
            get { return m_ComPort?.IsOpen ?? false; }
        }

        /// <summary>
        /// Gets the validator type
        /// </summary>
        /// <returns>Validator type to know which one is being used</returns>
        public override Validators ValidatorType
        {
            get { return Validators.SmartPayoutValidator; }
        }

        /// <summary>
        /// Gets or sets the name of the port that the validator is connected to
        /// </summary>
        /// <returns>the Com port name</returns>
        public override string PortName
        {
            get 
            {
                // While a port is open, its live name is returned. Otherwise the configured
                // m_PortName is returned, and Detect compares it with "-1" or empty to decide
                // whether to scan every port.
                if (m_ComPort?.IsOpen ?? false)
                {
                    return m_ComPort.PortName;
                }
                return m_PortName;
            }
            set { m_PortName = value; }
        }

        /// <summary>
        /// Returns true if the validator is payout nominal
        /// </summary>
        public override bool IsPayout
        {
            get
            {
                // Always true, whatever unit type was identified.
                return true;
            }
        }

        /// <summary>
        /// Returns channel number available for payout
        /// </summary>
        public override int PayoutChannels
        {
            get
            {
                // Unit type 0x12 reports a fixed 4 payout channels. Any other unit, including one
                // not yet identified, reports the channel count Identify read.
                if (m_UnitType == 0x12)
                {
                    return 4;
                }
                return NumberOfChannels;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Send a command to syncronise the internal sequence count at power up
        /// </summary>
        /// <returns>Sent status</returns>
        public bool SendSync()
        {
            // Command byte 0x11, which is also the first step of NegotiateKeys. The method returns
            // false only when SendCommand returns false, which happens just for commands listed in
            // PayoutCommands.NotLogErrorCmds; other send failures throw, and a failure reply
            // throws from CheckGenericResponses. Reset and the reconnect loops use the result as a
            // link check before negotiating keys.
            lock (locker)
            {
                cmd.CommandData[0] = 0x11;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return false;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
            return true;
        }

        /// <summary>
        /// Set the inhibits on the validator. This allows or disables acceptance of notes
        /// on a channel by channel basis.  Each bit that is set means the note is enabled 
        /// for acceptance.
        /// </summary>
        public void SetInhibits()
        {
            lock (locker)
            {
                // Builds its own SSP_COMMAND with the port name set explicitly instead of using
                // the shared cmd, so the shared buffer's bytes and encryption flag are left
                // untouched.
                SSP_COMMAND lcmd = new SSP_COMMAND
                {
                    BaudRate = BoundRate,
                    ComPort = PortName
                };
                // Byte 1 is the channel mask. 0xff sets all eight bits, so every channel is
                // enabled; byte 2 is also sent as 0xff.
                lcmd.CommandData[0] = 0x02;
                lcmd.CommandData[1] = 0xff;
                lcmd.CommandData[2] = 0xff; // this doesn't matter as it is only an 8 channel device
                lcmd.CommandDataLength = 3;
                if (!SendCommand(lcmd))
                {
                    return;
                }
                CheckGenericResponses(lcmd.ResponseData);
            }
        }

        /// <summary>
        /// Some validators (such as the NV9 and NV10) do not provide any events for some statuses (such as credit) 
        /// by default. In order to retrieve those events, the high protocol status command should be run.
        /// </summary>
        public void EnableHighProEvents()
        {
            // Command byte 0x19, sent unencrypted. A failure reply becomes a ValidatorException
            // from CheckGenericResponses, and a quiet send failure just returns.
            lock (locker)
            {
                cmd.CommandData[0] = 0x19;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Disable note acceptance
        /// </summary>
        public override void Disable()
        {
            lock (locker)
            {
                // Command byte 0x09. The local state changes only after the reply is checked, so a
                // failure reply, which throws, leaves _mValidatorCurState unchanged.
                cmd.CommandData[0] = 0x09;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);

                // A full-cashbox state is kept so disabling does not hide it. Otherwise the state
                // becomes UnitDisabled at once instead of waiting for the next poll.
                if (_mValidatorCurState != ValidatorState.CashboxFull)
                {
                    _mValidatorCurState = ValidatorState.UnitDisabled;
                }
            }
        }

        /// <summary>
        /// Enable note acceptance
        /// </summary>
        public override void Enable(bool bEscrow)
        {
            lock (locker)
            {
                // bEscrow is not read. StackBill sends the same command byte, 0x0A.
                cmd.CommandData[0] = 0x0A;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);

                // As in Disable, CashboxFull is kept; otherwise the local state jumps straight to
                // Idling.
                if (_mValidatorCurState != ValidatorState.CashboxFull)
                {
                    _mValidatorCurState = ValidatorState.Idling;
                }
            }
        }

        /// <summary>
        /// Reset the validator
        /// </summary>
        public override void Reset()
        {
            // The whole reset runs under locker, including the reconnect loops and their sleeps of
            // several seconds. The poll thread and every other command wait until it finishes.
            lock (locker)
            {
                // Synchronises first. The result is ignored, and the reset command is sent either
                // way.
                SendSync();

                // Command byte 0x01. If this send fails quietly, Reset returns before
                // reconnecting, and neither Setup nor the Reseted event runs.
                cmd.CommandData[0] = 0x01;

                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                {
                    return;
                }

                CheckGenericResponses(cmd.ResponseData);

                // Shared by both reconnect loops to cap the number of attempts.
                int counter = 0;

                // Unit type 0x12 gets a longer recovery. Each attempt reopens the port, waits 5
                // seconds, then syncs and negotiates keys. It counts as linked only when
                // EnablePayout, GetAllLevelsNote and GetRouting(100) all complete without
                // throwing.
                if (m_UnitType == 0x12)
                {
                    bool opend = false;
                    bool linked = false;
                    // opend records whether sync and key negotiation succeeded, so later passes
                    // skip reopening the port and only retry the payout probe, after a 5-second
                    // wait when it throws. counter rises after every pass and is tested with > 12,
                    // so at most 13 passes run. After that, Reset returns without Setup or the
                    // Reseted event.
                    while (!opend || !linked)
                    {
                        if (!opend)
                        {
                            OpenComPort(PortName, BoundRate);
                            Thread.Sleep(5 * 1000);
                            opend = SendSync();
                            if (opend)
                            {
                                opend = NegotiateKeys();
                            }
                        }
                        if (opend)
                        {
                            try
                            {
                                // These three calls only probe that encrypted payout commands
                                // work; their results are discarded. GetRouting(100) sends nothing
                                // and returns false when 100 has no channel, and that still counts
                                // as linked.
                                EnablePayout();
                                GetAllLevelsNote();
                                GetRouting(100);
                                linked = true;
                            }
                            catch
                            {
                                Thread.Sleep(5 * 1000);
                            }
                        }
                        counter++;
                        if (counter > 12)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // Other units need only the port reopened, a 1-second wait, a sync and a key
                    // negotiation on each attempt.
                    bool linked = false;
                    // open and check com port is ready
                    while (!linked)
                    {
                        OpenComPort(PortName, BoundRate);
                        Thread.Sleep(1000);
                        linked = SendSync();
                        if (linked)
                        {
                            linked = NegotiateKeys();
                        }

                        // Gives up after 23 attempts (counter > 22), roughly 23 seconds of sleeps
                        // plus send time, and then skips Setup and the Reseted event.
                        counter++;
                        if (counter > 22)
                        {
                            return;
                        }
                    }

                    // Waits one more second after linking before Setup sends its commands.
                    Thread.Sleep(1000);
                }

                // Sets the protocol version, channel table, inhibit mask and display up again on
                // the freshly reset unit.
                Setup();
            }
            // Raised outside the lock, and only when every step above returned normally.
            CallOnReseted();
        }

        /// <summary>
        /// Raises the Reseted event. When events are asynchronous it is posted to
        /// m_OnResetedCallback through m_AsyncOperation; otherwise OnReseted runs on the calling
        /// thread.
        /// </summary>
        private void CallOnReseted()
        {
            if (m_CallEventsAsync)
            {
                m_AsyncOperation.Post(m_OnResetedCallback, null);
            }
            else
            {
                OnReseted();
            }
        }

        /// <summary>
        /// Enable to accept the Bill on the Current State
        /// </summary>
        public override void StackBill()
        {
            lock (locker)
            {
                // Set before sending so that HoldBill calls made while the stack is in progress
                // are ignored. Poll clears it when it decodes the next note-read event that
                // carries a channel.
                _stackRequested = true;
                cmd.CommandData[0] = 0x0A;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Enables to return the bill on the Current State
        /// </summary>
        public override void ReturnBill()
        {
            lock (locker)
            {
                cmd.CommandData[0] = 0x08;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        public override void HoldBill()
        {
            lock (locker)
            {
                // After StackBill, holding is skipped until Poll sees the next note read with a
                // channel, so a hold cannot undo a pending stack request.
                if (_stackRequested)
                {
                    return;
                }
                // Restarts the countdown PollThreadProc uses to resume polling. SendCommand clears
                // NeedToSendPoll for this command byte, 0x18, so Poll sends nothing until another
                // command is sent. Failing that, polling resumes once about 100 loop passes of at
                // least 300 ms each, around 30 seconds, have counted IdlingTime down to 0.
                IdlingTime = 100;
                cmd.CommandData[0] = 0x18;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Set the protocol version. If this command is not sent the protocol version defaults to 0x06
        /// </summary>
        /// <param name="pVersion">The protocol version to use.  This is a byte in Hex e.g. 0x06</param>
        public void SetProtocolVersion(byte pVersion)
        {
            lock (locker)
            {
                // Command byte 0x06 followed by the version. The result of SendCommand is ignored,
                // but CheckGenericResponses throws on a failure reply, and FindMaxProtocolVersion
                // relies on that exception to find the first version the unit refuses.
                cmd.CommandData[0] = 0x06;
                cmd.CommandData[1] = pVersion;
                cmd.CommandDataLength = 2;
                SendCommand(cmd);
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Query the force rejection code for the last rejected note
        /// </summary>
        /// <returns>The rejection value</returns>
        public byte QueryRejection()
        {
            // Command byte 0x17; it takes no lock of its own and, in this class, is called from
            // Poll, which already holds locker. It returns byte 1 of an OK reply, 0 on a quiet
            // send failure or an unrecognised status, and throws on a known failure reply.
            cmd.CommandData[0] = 0x17;
            cmd.CommandDataLength = 1;
            if (SendCommand(cmd) && CheckGenericResponses(cmd.ResponseData))
            {
                return cmd.ResponseData[1];
            }
            return 0x00;
        }

        /// <summary>
        ///  Negotiate AES encryption keys with the validator. This method
        /// handles the whole process of key negotiation
        /// </summary>
        public bool NegotiateKeys()
        {
            // The steps reuse cmd and must run in this order. First a sync; then SSPComms prepares
            // the host values; then generator, modulus and host intermediate key are sent; finally
            // the host key is derived from the unit's reply. Any quiet send failure returns false
            // before cmd.Key is changed.
            lock (locker)
            {
                cmd.CommandData[0] = 0x11;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd))
                {
                    return false;
                }

                // Called before the three sends below, which read keys.Generator, keys.Modulus and
                // keys.HostInter.
                eSSP.InitiateSSPHostKeys(keys, cmd);

                // Set generator
                cmd.CommandData[0] = 0x4A;
                // Each of the three key commands is 9 bytes: the command byte, then 8 bytes of a
                // 64-bit value, lowest byte first, taken by shifting right 8*i. For example, the
                // value 0x0102 is sent as 02 01 00 00 00 00 00 00.
                cmd.CommandDataLength = 9;
                byte i = 0;
                for (; i < 8; ++i)
                {
                    cmd.CommandData[i + 1] = (byte)(keys.Generator >> (8 * i));
                }

                if (!SendCommand(cmd))
                {
                    return false;
                }

                // Set modulus
                cmd.CommandData[0] = 0x4B;
                cmd.CommandDataLength = 9;
                for (i = 0; i < 8; ++i)
                {
                    cmd.CommandData[i + 1] = (byte)(keys.Modulus >> (8 * i));
                }

                if (!SendCommand(cmd))
                {
                    return false;
                }

                // Request key exchange
                cmd.CommandData[0] = 0x4C;
                cmd.CommandDataLength = 9;
                for (i = 0; i < 8; ++i)
                {
                    cmd.CommandData[i + 1] = (byte)(keys.HostInter >> (8 * i));
                }

                if (!SendCommand(cmd))
                {
                    return false;
                }

                // translate slave intermediate key
                keys.SlaveInterKey = 0;
                // The unit's reply to the exchange request holds its intermediate key in bytes 1
                // to 8, lowest byte first. It is rebuilt in the same byte order used for sending.
                for (i = 0; i < 8; ++i)
                {
                    keys.SlaveInterKey += (ulong)cmd.ResponseData[1 + i] << (8 * i);
                }

                // generate host key
                eSSP.CreateSSPHostEncryptionKey(keys);

                //set encryption key
                cmd.Key.FixedKey = 0x123456701234567;
                // CreateSSPHostEncryptionKey runs once SlaveInterKey is filled, and its
                // keys.KeyHost becomes the variable half of cmd.Key. From then on, every send with
                // EncryptionStatus set uses this key.
                cmd.Key.VariableKey = keys.KeyHost;
            }
            return true;
        }

        /// <summary>
        /// Get the Validator's information
        /// </summary>
        /// <returns>True if identified correctly</returns>
        public override bool Identify()
        {
            // Command byte 0x05. The reply is parsed at fixed offsets that depend on the channel
            // count n read from byte 12. The method takes no lock of its own; when Setup calls it,
            // it runs under Reset's lock.
            cmd.CommandData[0] = 0x05;
            cmd.CommandDataLength = 1;

            if (!SendCommand(cmd))
            {
                return false;
            }

            /* byte location in response data that relates to each piece of information */
            int index = 1;

            //Unit type
            byte unitType = cmd.ResponseData[index++];

            // Only the two unit types in _payoutUnitTypes, 0x06 and 0x12, are accepted. Any other
            // unit makes Identify return false, and Detect's scan treats that port as holding no
            // matching device.
            if (!_payoutUnitTypes.Contains(unitType))
            {
                return false;
            }

            m_UnitType = (char)unitType;

            //Firmware version
            firmware = string.Empty;
            // Bytes 2 to 5 are four firmware characters, with a dot inserted after the second, so
            // '0','1','2','3' become "01.23". A byte below 32 or equal to 127 makes Identify fail.
            while (index <= 5)
            {
                char ch = (char)cmd.ResponseData[index++];
                if (ch < 32 || ch == 127)
                    return false;
                firmware += ch;

                if (index == 4)
                    firmware += ".";
            }

            //date code
            index = 9;

            // Number of notes between 4 and 7
            index = 12;
            // Byte 12 is the channel count n, and n = 0 fails identification. The later offsets
            // are computed from n: for n = 7, the multiplier is at bytes 27 to 29, the protocol
            // byte at 30, and the channel values at bytes 52 to 79.
            int numCh = cmd.ResponseData[index++];
            this.m_NumberOfChannels = numCh;
            if (numCh == 0)
            {
                return false;
            }
            // Value for each channel
            index = 13 + this.m_NumberOfChannels;

            // Country code for each channel
            index = 13 + this.m_NumberOfChannels * 2;


            // The value multiplier is three bytes, most significant first: byte index shifted by
            // 16, index+1 shifted by 8, and index+2 as the low byte. For example, bytes 00 00 64
            // give 100.
            m_ValueMultiplier = cmd.ResponseData[index + 2];
            m_ValueMultiplier += (cmd.ResponseData[index + 1]) << 8;
            m_ValueMultiplier += (cmd.ResponseData[index]) << 16;

            index += 3;

            // Number of bytes in protocol version
            index = 16 + this.m_NumberOfChannels * 2;
            // Single protocol byte at 16+2n. Poll uses it to choose between the one-byte channel
            // form (8 or lower) and the counted 7-byte entry form (above 8) for note-read and
            // credit events.
            protocol = cmd.ResponseData[index++];

            index = 17 + this.m_NumberOfChannels * 2;
            int end = 17 + this.m_NumberOfChannels * 5;
            int counter = 0;
            byte[] nRealVal = new byte[3 * this.m_NumberOfChannels];
            while (index < end)
            {
                nRealVal[counter] = cmd.ResponseData[index++];
                nRealVal[counter] = cmd.ResponseData[index++];
                nRealVal[counter] = cmd.ResponseData[index++];
            }

            // Channel values are four bytes each, from 17+5n up to but not including 17+9n, and
            // are converted with CHelpers.ConvertBytesToInt32. They are stored without scaling.
            index = end;
            end = 17 + this.m_NumberOfChannels * 9;
            int nDenomVal = 0;
            counter = 0;
            int[] nValues = new int[this.m_NumberOfChannels];
            while (index < end)
            {
                nDenomVal = CHelpers.ConvertBytesToInt32(cmd.ResponseData, index);
                nValues[counter] = nDenomVal;
                index += 4;
                counter++;
            }

            // The channel table is rebuilt: one enabled entry per channel, in channel order, each
            // marked RUB and carrying the value read above.
            m_UnitDataList.Clear();

            for (byte i = 0; i < m_NumberOfChannels; i++)
            {
                m_UnitDataList.Add(new BillInfo
                {
                    BEnabled = true,
                    ValidatorCurrency = ValidatorCurrency.RUB,
                    UlDenomination = ((ulong)nValues[i])
                });
                // Maps each channel value to its 1-based channel number for
                // GetCurrencyChannelValue; the first value maps to channel 1.
                m_denomChanels.AddWithReplace(nValues[i], i+1);
            }
            // Fills SerialNum as a side effect. Its result does not affect whether Identify
            // succeeds.
            GetSerialNumber();

            return true;
        }

        /// <summary>
        /// Get serial number
        /// </summary>
        /// <returns>Serial number</returns>
        public string GetSerialNumber()
        {
            // Command byte 0x0C; the serial is converted from the reply starting at byte 1. A
            // conversion result of -1 is stored as an empty string. A quiet send failure returns
            // an empty string and leaves SerialNum unchanged.
            cmd.CommandData[0] = 0x0C;
            cmd.CommandDataLength = 1;
            if (!SendCommand(cmd))
            {
                return string.Empty;
            }
            int nRetVal = CHelpers.ConvertByteArrayToUInt32(cmd.ResponseData, 1);
            SerialNum = nRetVal == -1 ? string.Empty : nRetVal.ToString();
            return SerialNum;
        }

        /// <summary>
        /// Get denom/channel value
        /// </summary>
        /// <param name="denom">Denomination</param>
        /// <returns>Channel value</returns>
        private int GetCurrencyChannelValue(int denom)
        {
            // TryGetValue leaves index at 0 for an unknown denomination, and real channels start
            // at 1, so 0 means unsupported. GetNoteAmount, SetRouting, GetRouting and the
            // by-denomination payout and float methods use this to skip unknown values without
            // contacting the unit.
            Int32 index;
            m_denomChanels.TryGetValue(denom, out index);
            return index;
        }

        /// <summary>
        /// Check response commands
        /// </summary>
        /// <param name="ResponseData">Response data</param>
        /// <returns>Check status</returns>
        private bool CheckGenericResponses(byte[] ResponseData)
        {
            // Byte 0 of every reply is the generic status, and only 0xF0 returns true. The listed
            // failure codes are logged and thrown as ValidatorException with LOGICAL_ERROR, so
            // callers that ignore the return value still stop on them. Any other status byte
            // returns false without logging.
            switch (ResponseData[0])
            {
                case 0xF0: // OK
                    return true;
                case 0xF5: // cannot process command
                    // For a cannot-process reply, byte 1 holds a reason. Reason 0x03 is logged as
                    // busy along with the current state; any other reason is logged in hex.
                    if(ResponseData[1] == 0x03)
                    {
                        log.Error($"Validator has responded with \"Busy\", command cannot be processed at this time CurrentState:{CurrentState}.");
                    }
                    else
                    {
                        log.Error("Command response is CANNOT PROCESS COMMAND, error code - 0x{0}", BitConverter.ToString(ResponseData, 1, 1));
                    }

                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xF8: // fail
                    log.Error("Command response is FAIL");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xFA: // key not set
                    log.Error("Command response is KEY NOT SET, Validator requires encryption on this command or there is a problem with the encryption on this request");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xF4: // parameter out of range
                    log.Error("Command response is PARAM OUT OF RANGE");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xF6: // software error
                    log.Error("Command response is SOFTWARE ERROR");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xF2: // unknown command
                    log.Error("Command response is UNKNOWN");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                case 0xF3: // wrong parameters
                    log.Error("Command response is WRONG PARAMETERS");
                    throw new ValidatorException(ValidatorStatusCode.LOGICAL_ERROR);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Send a command to the validator
        /// </summary>
        /// <param name="cmd">SSP_COMMAND structure</param>
        /// <returns>True if the command was sent successfully</returns>
        public bool SendCommand(SSP_COMMAND cmd)
        {
            // Every command goes through here. The lock is reentrant, so callers that already hold
            // locker are unaffected.
            lock (locker)
            {
                // Pauses 1 ms before each command.
                Thread.Sleep(1);
                // Poll sends only while NeedToSendPoll is true. Command byte 0x18 (HoldBill)
                // clears it, and any other command, including Poll's own, sets it again.
                NeedToSendPoll = !(cmd.CommandData[0] == 0x18);
                // EncryptionStatus is cleared even when the send fails. Commands in
                // PayoutCommands.NotLogErrorCmds fail quietly with false; all others log the port
                // status and throw ERROR_SENDING_COMMAND.
                if (!eSSP.SSPSendCommand(cmd, info))
                {
                    cmd.EncryptionStatus = false;
                    if (!PayoutCommands.NotLogErrorCmds.Contains(cmd.CommandData[0]))
                    {
                        log.Error("Sending command failed Port status: {0}", cmd.ResponseStatus);
                        throw new ValidatorException(ValidatorStatusCode.ERROR_SENDING_COMMAND);
                    }
                    else
                    {
                        return false;
                    }
                }
                // Encryption covers one send only, so every method that needs it must set
                // cmd.EncryptionStatus to true again right before calling SendCommand.
                cmd.EncryptionStatus = false;
            }
            return true;
        }

        #region communication

        /// <summary>
        /// Opens the serial port for communications with the NV9USB
        /// </summary>
        public override void Open()
        {
            // Calling Open while the port is open does nothing, so only one poll thread is
            // started. Detect throws when no port could be opened, and then no thread starts.
            if (!IsOpen)
            {
                Detect();
                // The thread runs PollThreadProc until m_ExitEvent is set; DisposeInternal sets it
                // and then joins the thread.
                m_PollThread = new Thread(PollThreadProc)
                {
                    Name = "SmartPayoutValidator"
                };
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    m_PollThread.SetApartmentState(ApartmentState.STA);
                m_PollThread.Start();
            }
        }

        /// <summary>
        /// Check if a unit is supported (by unit number in bill table)
        /// </summary>
        /// <param name="index">0-based. TableSize-1 bytes supported even if fewer notes in table</param>
        /// <returns>Is supports or not</returns>
        public override bool IsBillSupported(int index)
        {
            return index >= 0 && index < m_UnitDataList.Count;
        }

        /// <summary>
        /// Gets unit information at specified position
        /// </summary>
        /// <param name="index">0-based</param>
        /// <returns>custom structure</returns>
        public override BillInfo GetBillInfo(int index)
        {
            // The index is 1-based, matching channel numbers: 1 returns the first table entry,
            // while 0, negatives and values past the table return null.
            index--;

            if (index >= m_UnitDataList.Count || index < 0)
            {
                return null;
            }
            return m_UnitDataList[index];
        }

        /// <summary>
        /// Gets unit information by currency/denomination combination
        /// </summary>
        /// <returns></returns>
        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // A lookup happens only when ulDenom is at least 1, returning the first entry whose
            // stored value equals ulDenom, or null if none does. For 0 a new empty BillInfo is
            // returned rather than null.
            if (ulDenom >= 1)
            {
                return m_UnitDataList.FirstOrDefault(d => d.UlDenomination == ulDenom);
            }
            return new BillInfo();
        }

        /// <summary>
        /// Gets reject code description (not used in ITL validators)
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // Always null; this class holds no reject-code texts.
            return null;
        }

        /// <summary>
        /// Gets failure code description (not used in ITL validators)
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            return null;
        }

        /// <summary>
        /// Gets the filled table of enabled channels for itl validators
        /// </summary>
        /// <returns></returns>
        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // Returns the 0-based table position of the first entry with that value when ulDenom
            // is at least 1. It returns -1 when nothing matches or the value is 0.
            if (ulDenom >= 1)
            {
                return m_UnitDataList.FindIndex(o => o.UlDenomination == ulDenom);
            }

            return -1;
        }

        /// <summary>
        /// Gets ISO code constant of currency
        /// </summary>
        /// <param name="countryCode">ISO 3166-2</param>
        /// <returns></returns>
        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            // Always RUB; the country code argument is not read.
            return ValidatorCurrency.RUB;
        }

        /// <summary>
        /// Do nothing, just need to override the abstract method
        /// </summary>
        /// <param name="validatorState"></param>
        /// <param name="data"></param>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {
        }

        /// <summary>
        /// Polls the device and detects Validator new events and states
        /// </summary>
        /// <param name="validatorState">The method returns the Validator events</param>
        /// <param name="data">The method returns the Bill index, when escrow and banknote stacked and Incomplete etc. events are called</param>
        public override void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states)
        {
            // The poll command is built, sent and decoded under locker, so no other thread's
            // command can overwrite cmd.ResponseData while the loop below reads it.
            lock (locker)
            {
                // A null list from the caller is replaced with a new one; decoded events are
                // appended after whatever the list already holds.
                states = states ?? new List<PollResponse>();
                // Starts from the cached state, which is also what the caller gets back while
                // polling is paused.
                validatorState = CurrentState;

                //Don't poll until "dispensing"/"stacking" 
                if (!NeedToSendPoll)
                {
                    return;
                }

                // Command byte 0x07. A failed send sets the state to the enum default and throws,
                // and PollThreadProc counts that toward its reconnect threshold.
                cmd.CommandData[0] = 0x07;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    validatorState = default(ValidatorState);
                    throw new ValidatorException(ValidatorStatusCode.ERROR_SENDING_COMMAND);
                }

                // Byte 0 is the generic status, and each later byte is read as an event code.
                // Cases with payload move i past their own data, so the loop's ++i lands on the
                // next event code. Codes that match no case, including payload bytes a case left
                // in place, are stepped over.
                var rejectedIndexes = new List<int>();
                for (byte i = 1; i < cmd.ResponseDataLength; ++i)
                {
                    byte rData = cmd.ResponseData[i];
                    int value;
                    switch (rData)
                    {
                        case 0xF1: // slave reset
                            states.Add(new PollResponse(ValidatorState.Initializing));
                            break;
                        case 0xEF: // note read
                            // A non-zero byte after the code means the note has been identified.
                            // Zero means it is still being read and is reported as AcceptingBill;
                            // that zero byte is then visited as an event code, matches nothing and
                            // is passed over.
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                // Pauses polling until the host sends another command, such as
                                // StackBill or ReturnBill, or until the poll thread's IdlingTime
                                // countdown re-enables it. It also clears the stack request so the
                                // next HoldBill is sent.
                                NeedToSendPoll = false;
                                _stackRequested = false;
                                int zero = 0;
                                // Above protocol 8, the event carries a count byte followed by
                                // 7-byte entries. The channel of the RUB entry's value divided by
                                // 100 is taken, and i skips count*7+1 bytes: for one entry at
                                // i = 3, the count is at 4 and the entry at 5 to 11, so i becomes
                                // 11 and the loop moves on to 12. With no RUB entry the value
                                // stays 0.
                                if (protocol > 0x08)
                                {
                                    GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out zero);
                                    zero = GetCurrencyChannelValue(zero);
                                    i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                                }
                                else
                                {
                                    // Up to protocol 8 the byte after the code is itself the
                                    // 1-based channel number.
                                    zero = cmd.ResponseData[i + 1];
                                    i++; //SSP6 only send one note which we can increment
                                }

                                states.Add(new PollResponse(ValidatorState.EscrowPositionBillStacked, zero));
                            }
                            else
                            {
                                states.Add(new PollResponse(ValidatorState.AcceptingBill));
                            }
                            break;
                        case 0xEE: // note credit
                            // Credit uses the same two layouts as note read, and the decoded
                            // number becomes the BillStacked event data. When the byte after the
                            // code is zero, nothing is added and i is not advanced.
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                int channel = 0;
                                if (protocol > 0x08)
                                {
                                    GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out channel);
                                    channel = GetCurrencyChannelValue(channel);
                                    i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                                }
                                else
                                {
                                    channel = cmd.ResponseData[i + 1];
                                    i++; //SSP6 only send one note which we can increment
                                }
                                states.Add(new PollResponse(ValidatorState.BillStacked, channel));
                            }
                            break;
                        case 0xED: // note rejecting
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                // RejectingBill is added only when the previous entry is not
                                // already RejectingBill, so repeated rejecting codes in one reply
                                // produce a single event.
                                if (states?.LastOrDefault()?.ValidatorState != ValidatorState.RejectingBill)
                                {
                                    states.Add(new PollResponse(ValidatorState.RejectingBill));
                                }
                            }
                            else
                            {
                                // A zero byte after the code means the rejection has finished. The
                                // reason is fetched from the unit with QueryRejection once the
                                // whole reply is decoded and stored as the event data, again only
                                // when the previous entry is not already RejectedBill.
                                if (states?.LastOrDefault()?.ValidatorState != ValidatorState.RejectedBill)
                                {
                                    rejectedIndexes.Add(states.Count);
                                    states.Add(new PollResponse(ValidatorState.RejectedBill));
                                }
                            }
                            break;
                        case 0xEC: // note rejected
                            states.Add(new PollResponse(ValidatorState.EscrowPositionBillReturned));
                            break;
                        case 0xCC: // note stacking
                            states.Add(new PollResponse(ValidatorState.EscrowPositionBillStacking));
                            break;
                        case 0xEA: // safe jam
                            states.Add(new PollResponse(ValidatorState.NonFraudFailure));
                            break;
                        case 0xE9: // unsafe jam
                            states.Add(new PollResponse(ValidatorState.FraudFailure));
                            break;
                        case 0xE8: // disabled
                            // Added only when disabled is the first event in the reply (i == 1);
                            // later in a reply it adds nothing.
                            if (i == 1)
                            {
                                states.Add(new PollResponse(ValidatorState.UnitDisabled));
                            } //if you dont do this then some units wont know they have been disabled
                            break;
                        case 0xE6: // fraud attempt
                            // Carries a counted list of 7-byte entries like the dispense events.
                            // Only the event is recorded, and the entries are skipped.
                            states.Add(new PollResponse(ValidatorState.CashboxPartiallyRemoved));
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xE7: // stacker full
                            states.Add(new PollResponse(ValidatorState.CashboxFull));
                            break;
                        case 0xE1: // note cleared from front
                            // The next byte becomes the event data unchanged and is skipped with
                            // i++.
                            states.Add(new PollResponse(ValidatorState.EscrowPositionBillReturned, cmd.ResponseData[i + 1]));
                            i++;
                            break;
                        case 0xE2: // note cleared into cashbox
                            // The next byte is the channel. A zero channel adds nothing, but the
                            // byte is skipped either way.
                            if (cmd.ResponseData[i + 1] > 0)
                            {
                                states.Add(new PollResponse(ValidatorState.BillStacked, cmd.ResponseData[i + 1]));
                            }
                            i++;
                            break;
                        case 0xE3: // cashbox removed
                            states.Add(new PollResponse(ValidatorState.CashboxRemoved));
                            break;
                        case 0xE4: // cashbox replaced
                            // Cashbox replaced is reported as Initializing, the same as a slave
                            // reset, so the inhibit mask is sent again.
                            states.Add(new PollResponse(ValidatorState.Initializing));
                            break;
                        case 0xDA: // dispensing
                            // Dispensing, dispensed, floating, floated, jammed, halted, time-out
                            // and smart-empty events all carry a count byte and 7-byte entries.
                            // Each entry is a 4-byte value followed by 3 bytes of currency text.
                            // Only the RUB value divided by 100 becomes the event data. With no
                            // RUB entry no event is added, but i still skips count*7+1 bytes so
                            // decoding stays aligned.
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.BillDispensing, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD2: // dispensed
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.BillDispensed, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD7: // floating
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.BillFloating, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD8: // floated
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.BillFloated, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD5: // jammed
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.HopperJammed, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD6: // halted
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.HopperHalted, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xD9: // time out
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.HopperTimeout, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        // Increases according to note passed so need to decrement additionaly (i+=...)
                        case 0xDC: // incomplete payout
                            // Incomplete-payout entries are 11 bytes each (value dispensed, value
                            // requested, currency), hence the count*11+1 skip; for 2 entries i
                            // moves 23 bytes before the loop's ++. The event is added only when at
                            // least one entry was decoded.
                            var incompletes = GetIncomplete(cmd, i + 1) ?? new List<IncompletePayout>();
                            if (incompletes.Any())
                            {
                                states.Add(new PollResponse(ValidatorState.IncompletePayout, incompletes));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 11 + 1);
                            break;
                        case 0xDD: // incomplete float
                            var intcompletedData = GetIncomplete(cmd, i + 1) ?? new List<IncompletePayout>();
                            if (intcompletedData.Any())
                            {
                                states.Add(new PollResponse(ValidatorState.IncompleteFloat, intcompletedData));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 11 + 1);
                            break;
                        case 0xC2: // emptying
                            states.Add(new PollResponse(ValidatorState.CashboxEmptying));
                            break;
                        case 0xC3: // emptied
                            states.Add(new PollResponse(ValidatorState.CashboxEmptied));
                            break;
                        case 0xB3: // smart emptying
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.HopperDispense, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xB4: // smart emptied
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                states.Add(new PollResponse(ValidatorState.HopperStored, value));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 1);
                            break;
                        case 0xDB: // note stored in payout
                            states.Add(new PollResponse(ValidatorState.NoteStoredAsPartOfFloat));
                            break;
                        case 0xE0: // note path open
                            states.Add(new PollResponse(ValidatorState.NotePathOpen));
                            break;
                        case 0x83: // channel disable
                            // The byte after the code becomes the event data, which the poll loop
                            // casts to ValidatorFailureCode.
                            states.Add(new PollResponse(ValidatorState.TransportMotorFailure, cmd.ResponseData[i + 1]));
                            i++;
                            break;
                        case 0xCE: // note held in bezel
                            ValidatorCurrency heldCurrency;
                            // Fixed layout: a 4-byte value at i+1, divided by 100, then 3 bytes of
                            // currency text at i+5. The result of TryParseEnum is ignored. i += 7
                            // plus the loop's ++ moves past all 7 data bytes.
                            EnumHelper.TryParseEnum<ValidatorCurrency>(CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 5, 3), out heldCurrency);
                            var notesHeld = new NoteHeldInBezelEventArgs((ulong)CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100, heldCurrency);
                            states.Add(new PollResponse(ValidatorState.NoteHeldInBezel, notesHeld));
                            i += 7;
                            break;
                        case 0xC9: // note transferred to stacker
                            // Same 7-byte layout as note held in bezel; value and currency go into
                            // BillTransferedToStackerEventArgs. LastBillTransferedToStacker is in
                            // AllowMultiStates, so PollThreadProc raises it even when it repeats
                            // with equal data.
                            var transferedDenom = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            ValidatorCurrency transferedCurrency;
                            EnumHelper.TryParseEnum<ValidatorCurrency>(CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 5, 3), out transferedCurrency);
                            var billTransfered = new BillTransferedToStackerEventArgs(transferedDenom, transferedCurrency, BillType.Normal);
                            states.Add(new PollResponse(ValidatorState.LastBillTransferedToStacker, billTransfered));
                            i += 7;
                            break;
                        case 0xB0: // jam recovery
                            states.Add(new PollResponse(ValidatorState.JamRecovery));
                            i++;
                            break;
                        case 0xB1: // error during payout
                            // A count byte and 7-byte entries, then one extra byte holding the
                            // error code at count*7+i+2, which is why i skips count*7+2. For one
                            // entry at i = 3: count at 4, entry at 5 to 11, code at 12; i becomes
                            // 12 and the loop moves on to 13.
                            if (GetDispensingDenom(cmd, i + 1).TryGetValue(ValidatorCurrency.RUB.ToString(), out value))
                            {
                                var error = new ErrorDuringPayoutEventArgs((ulong)value,
                                    ValidatorCurrency.RUB,
                                    (ErrorDuringPayoutCodes)cmd.ResponseData[cmd.ResponseData[i + 1] * 7 + i + 2]);
                                states.Add(new PollResponse(ValidatorState.ErrorDuringPayout, error));
                            }
                            i += (byte)(cmd.ResponseData[i + 1] * 7 + 2);
                            break;
                        case 0xCB:
                            // The reset-time store, stacker and dispense events carry a fixed
                            // 7-byte value and currency. The value divided by 100 becomes the
                            // event data.
                            var dispensing = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            states.Add(new PollResponse(ValidatorState.NoteIntoStoreAtReset, dispensing));
                            i += 7;
                            break;
                        case 0xCA:
                            var dispensed = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            states.Add(new PollResponse(ValidatorState.NoteIntoStackerAtReset, dispensed));
                            i += 7;
                            break;
                        case 0xCD:
                            var dispensedAtReset = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 1) / 100;
                            states.Add(new PollResponse(ValidatorState.NoteDispensedAtReset, dispensedAtReset));
                            i += 7;
                            break;
                    }// End Switch
                }

                if (rejectedIndexes.Any())
                {
                    var rejection = QueryRejection();
                    foreach (var index in rejectedIndexes)
                    {
                        states[index] = new PollResponse(ValidatorState.RejectedBill, rejection);
                    }
                }

                // The single-state outputs take the first decoded event. With none, the cached
                // state is returned and data is left as the caller passed it.
                var response = states.FirstOrDefault();
                if (response != null)
                {
                    validatorState = response.ValidatorState;
                    data = response.Data;
                }
                else
                {
                    validatorState = CurrentState;
                }
            }
        }

        /// <summary>
        /// Gets dispensing denoms and the amount of notes
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="startIndex"></param>
        /// <returns>Dictionary where Key = Currency code, Value = Denomination</returns>
        private Dictionary<string, int> GetDispensingDenom(SSP_COMMAND cmd, int startIndex)
        {
            // startIndex points at the count byte, and entries follow from startIndex+1 in 7-byte
            // steps. The loop also stops when an entry would run past the buffer, and a currency
            // seen twice keeps its first value. For count 1, value 50000 and currency text RUB,
            // the result is {RUB: 500}.
            Dictionary<string, int> dispensing = new Dictionary<string, int>();
            var length = cmd.ResponseData[startIndex] * 7;
            // When count*7 is not smaller than the buffer length, nothing is decoded and an empty
            // dictionary is returned.
            if (length < cmd.ResponseData.Length)
            {
                for (var i = startIndex + 1; i < startIndex + 1 + length && i + 7 <= cmd.ResponseData.Length; i += 7)
                {
                    var currency = CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 4, 3);
                    // Values arrive in hundredths, and integer division drops the remainder, so
                    // 50050 becomes 500.
                    var denomination = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i) / 100;
                    if (!dispensing.ContainsKey(currency))
                    {
                        dispensing.Add(currency, denomination);
                    }
                }
            }

            return dispensing;
        }

        /// <summary>
        /// Deserialize incomplete data
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private List<IncompletePayout> GetIncomplete(SSP_COMMAND cmd, int startIndex)
        {
            // Same counted layout as GetDispensingDenom but with 11-byte entries: dispensed value
            // at i and requested value at i+4, both divided by 100, and currency text at i+8.
            // Enum.Parse throws when the text is not a ValidatorCurrency name, and the exception
            // propagates out of Poll.
            List<IncompletePayout> result = new List<IncompletePayout>();
            var length = cmd.ResponseData[startIndex] * 11;
            for (var i = startIndex + 1; i < startIndex + 1 + length && i + 11 <= cmd.ResponseData.Length; i += 11)
            {
                result.Add(new IncompletePayout
                {
                    ValueDispensed = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i) / 100,
                    ValueRequested = CHelpers.ConvertBytesToInt32(cmd.ResponseData, i + 4) / 100,
                    Currency = (ValidatorCurrency)Enum.Parse(typeof(ValidatorCurrency), CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, i + 8, 3))
                });
            }

            return result;
        }

        /// <summary>
        /// Set up the validator after the connection
        /// </summary>
        /// <returns>True if the validator was identified</returns>
        private bool Setup()
        {
            // The protocol is negotiated before Identify runs, and a version below 6 is never sent
            // here.
            byte ver = FindMaxProtocolVersion();
            if (ver >= 0x06)
            {
                SetProtocolVersion(ver);
            }
            // A failed identification stops setup before the inhibits and display commands are
            // sent. Reset ignores this result, while Detect's port scan treats it as a failure.
            if (!Identify())
            {
                return false;
            }

            SetInhibits();
            DisplayOn();
            return true;
        }

        /// <summary>
        /// Find max protocol version
        /// </summary>
        /// <returns>Protocol version</returns>
        private byte FindMaxProtocolVersion()
        {
            // Probes versions upward from 6. Each accepted version moves on to the next, and the
            // first refused one throws from CheckGenericResponses; the catch then returns the
            // previous version, never less than 6. For example, accepting 6, 7 and 8 and refusing
            // 9 gives 8. If every version through 12 is accepted, 6 is returned. Because the last
            // command sent may have been refused, Setup sends the chosen version again.
            byte ver = 0x06;
            while (true)
            {
                try
                {
                    SetProtocolVersion(ver);
                    if (cmd.ResponseData[0] == 0xF8)
                    {
                        return --ver;
                    }
                    ver++;

                    if (ver > 12)
                    {
                        return 0x06;
                    }
                }
                catch
                {
                    if (ver > 0x06)
                    {
                        ver--;
                    }
                    return ver;
                }
            } // End while loop
        }

        /// <summary>
        /// Detect the port of the validator connected and open that port
        /// </summary>
        public override void Detect()
        {
            // The whole detection runs under a lock on the current port object, and the current
            // port is closed first. A name of "-1" or an empty name means every available port is
            // scanned; otherwise only the configured port is tried.
            lock (m_ComPort)
            {
                ClosePort();
                if (PortName.Equals("-1") || String.IsNullOrEmpty(PortName))
                {
                    string[] portNames = SerialPortManager.AvaliablePorts;
                    foreach (string pn in portNames)
                    {
                        // Ports that cannot be reserved are skipped. Each candidate is opened,
                        // given 1 second, and must then pass key negotiation, Identify, Reset and
                        // Setup. The first that does becomes m_PortName and keeps its reservation.
                        if (SerialPortManager.ReservePort(pn))
                        {
                            try
                            {
                                OpenComPort(pn, BoundRate);
                                cmd.ComPort = pn;
                                Thread.Sleep(1000);
                                if (NegotiateKeys())
                                {
                                    if (Identify())
                                    {
                                        Reset();
                                        if (!Setup())
                                        {
                                            // Thrown inside the try, so the catch below handles
                                            // it: the port is closed and released, and the scan
                                            // moves on.
                                            throw new ValidatorException(ValidatorStatusCode.CANNOT_DETECT_PORT);
                                        }
                                        m_PortName = pn;
                                        break;
                                    }
                                }
                                // Reached when negotiation or identification fails; the port is
                                // closed and its reservation released.
                                ClosePort();
                                SerialPortManager.ReleasePort(pn);
                            }
                            catch
                            {
                                ClosePort();
                                SerialPortManager.ReleasePort(pn);
                            }
                        }
                    }
                }
                else if (SerialPortManager.ReservePort(PortName))
                {
                    try
                    {
                        // A configured port is opened only once reserved, and Setup's result is
                        // not checked.
                        OpenComPort(PortName, BoundRate);
                        cmd.ComPort = PortName;
                        Thread.Sleep(1000);
                        if (NegotiateKeys())
                        {
                            if (Identify())
                            {
                                Reset();
                                Setup();
                            }
                            else
                            {
                                ClosePort();
                                SerialPortManager.ReleasePort(PortName);
                            }
                        }
                        else
                        {
                            ClosePort();
                            SerialPortManager.ReleasePort(PortName);
                        }
                    }
                    catch
                    {
                        ClosePort();
                        SerialPortManager.ReleasePort(PortName);
                    }
                }// End if portName
                // On either path, a closed port at the end means no matching unit answered,
                // reported as CANNOT_DETECT_PORT; Open then starts no poll thread.
                if (!IsOpen)
                {
                    throw new ValidatorException(ValidatorStatusCode.CANNOT_DETECT_PORT);
                }
            } // End Lock
        }

        /// <summary>
        /// Open the serial or USB port
        /// </summary>
        /// <param name="portName">The com port to use</param>
        /// <param name="boundRate">The baud rate to communicate with the validator</param>
        /// <returns>True if port was opened successfully</returns>
        public bool OpenComPort(string portName, int boundRate)
        {
            // Any current port is closed before opening, so repeated calls from the reconnect
            // loops never hold two ports open. m_ComPort is replaced through the out parameter,
            // and OpenSSPComPort's result is returned.
            lock (m_ComPort)
            {
                ClosePort();

                if (!eSSP.OpenSSPComPort(portName, boundRate, out m_ComPort))
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Handler for Device Dispose events.
        /// </summary>
        protected override void DisposeInternal()
        {
            // The poll thread is started only by a successful Open, so it is signalled and joined
            // whenever one exists. Resetting m_ExitEvent afterwards lets a later Open
            // start a new thread.
            if (m_PollThread != null)
            {
                m_ExitEvent.Set();
                m_PollThread.Join();
                m_ExitEvent.Reset();
            }
            // The port is then closed and released, and the SSP objects, command buffer and
            // identification fields go back to the constructor's values, so a later Open
            // negotiates keys and identifies the unit again.
            ClosePort();
            SerialPortManager.ReleasePort(PortName);

            eSSP = new SSPComms();
            keys = new SSP_KEYS();
            sspKey = new SSP_FULL_KEY();
            info = new SSP_COMMAND_INFO();

            BoundRate = 9600;
            // Initialise the variables for the main SSP command
            cmd = new SSP_COMMAND
            {
                BaudRate = BoundRate,
                EncryptionStatus = false
            };
            m_NumberOfChannels = 0;
            m_ValueMultiplier = 1;
            m_UnitType = (char)0xff;
            m_UnitDataList = new List<BillInfo>();

            m_CallEventsAsync = true;
            m_PollThread = null;
        }

        #endregion

        #region SMART Payout

        public override void OnInitializing()
        {
            // Re-sends the inhibit mask before the base handling runs; the poll loop raises
            // Initializing after a slave reset or a replaced cashbox.
            SetInhibits();
            base.OnInitializing();
        }

        /// <summary>
        /// Receives list of available denominations. In case of ITL validators, the table contains the set even without connectivity to the device. 
        /// So the value need to be initialized at connection time and after every SetDefaultRouteTable, (filled or peeled) call.
        /// </summary>
        public override void InitializeBillTable()
        {
        }

        /// <summary>
        /// Updates the peeled or filled bill table
        /// </summary>
        public override void UpdateBillTable()
        {
        }

        /// <summary>
        /// Gets dataset version of the validator
        /// </summary>
        /// <returns></returns>
        public override string GetDatasetVersion()
        {
            // Command byte 0x21. The reply after the status byte, ResponseDataLength-1 bytes, is
            // returned as ASCII text. A quiet send failure or an unrecognised status gives an
            // empty string.
            lock (locker)
            {
                cmd.CommandData[0] = 0x21;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData))
                {
                    return string.Empty;
                }
                return CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, 1, cmd.ResponseDataLength - 1);
            }
        }

        /// <summary>
        /// Enabled payin and payout
        /// </summary>
        /// <returns>bool response</returns>
        public override bool EnablePayout()
        {
            lock (locker)
            {
                // Encrypted command byte 0x5C. Returns true only for an OK reply and false on a
                // quiet send failure or an unrecognised status; known failure replies throw. Reset
                // uses it as part of its link probe for unit type 0x12.
                cmd.CommandData[0] = 0x5C;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;
                if (!SendCommand(cmd))
                {
                    return false;
                }

                return CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Disabled payin and payout
        /// </summary>
        public override bool DisablePayout()
        {
            lock (locker)
            {
                // Encrypted command byte 0x5B, with the same return rules as EnablePayout.
                cmd.CommandData[0] = 0x5B;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;
                if (!SendCommand(cmd))
                {
                    return false;
                }
                return CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Sets display on the Stacker unit
        /// </summary>
        public override void DisplayOn()
        {
            lock (locker)
            {
                // Command byte 0x03; Setup calls it after SetInhibits.
                cmd.CommandData[0] = 0x03;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Sets display off on the Stacker unit
        /// </summary>
        public override void DisplayOff()
        {
            lock (locker)
            {
                // Command byte 0x04. Failure replies throw, and a quiet send failure just returns.
                cmd.CommandData[0] = 0x04;
                cmd.CommandDataLength = 1;
                if (!SendCommand(cmd))
                {
                    return;
                }

                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Configure the bezel LEDs in bank note validator unit for default settings
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <param name="set"></param>
        public override void ConfigureBezel(byte red, byte green, byte blue, bool set = false)
        {
            // Five bytes: command 0x54, red, green, blue, then 1 when set is true and 0 otherwise.
            // It takes no lock of its own, since SendCommand locks around the send, and the reply
            // status is not checked.
            cmd.CommandData[0] = 0x54;
            cmd.CommandData[1] = red;
            cmd.CommandData[2] = green;
            cmd.CommandData[3] = blue;
            cmd.CommandData[4] = set == true ? (byte)1 : (byte)0;
            cmd.CommandDataLength = 5;
            SendCommand(cmd);
        }

        /// <summary>
        /// Get the current number of notes in the payout device.
        /// The command we send
        /// [0]0x35    number of parameters in command
        /// [1-4]0x00000064	Denomination in question
        /// [5-7]GBP	    Country Code
        /// </summary>
        /// <param name="denom">Denomination to get the amount of</param>
        /// <param name="currency">The currency to be issued</param>
        /// <returns>Note amount</returns>
        public override int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                // Unknown denominations return 0 without contacting the unit.
                int index = GetCurrencyChannelValue(denom);
                if (index == 0)
                {
                    return 0;
                }

                // Eight bytes, encrypted: command 0x35, the value in hundredths at bytes 1 to 4
                // (denom 100 is sent as 10000), and the currency name's bytes from byte 5.
                cmd.CommandData[0] = 0x35;
                byte[] data = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(data, 0, cmd.CommandData, 1, data.Length);
                byte[] currencyData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyData, 0, cmd.CommandData, 5, currencyData.Length);
                cmd.CommandDataLength = 8;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData))
                {
                    return 0;
                }

                // Only byte 1 of the reply is returned, so the count is always between 0 and 255.
                return cmd.ResponseData[1];
            }
        }

        /// <summary>
        /// Set single routing
        /// </summary>
        /// <param name="denom">Denomination to set routing for</param>
        /// <param name="set">True to payout, else to stack</param>
        /// <param name="currency">The currency of the denomination</param>
        public override void SetRouting(int denom, bool set, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                // Unknown denominations return without sending anything.
                int index = GetCurrencyChannelValue(denom);
                if (index == 0)
                {
                    return;
                }
                cmd.CommandData[0] = 0x3B;
                // Byte 1 is 0 to route to payout (set true) and 1 to route to the stacker;
                // GetRouting reads the same convention back. The value in hundredths is at bytes 2
                // to 5 and the currency from byte 6, 9 bytes in all, encrypted.
                cmd.CommandData[1] = (byte)(set == false ? 1 : 0);
                byte[] data = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(data, 0, cmd.CommandData, 2, data.Length);
                byte[] currencyData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyData, 0, cmd.CommandData, 6, currencyData.Length);
                cmd.CommandDataLength = 9;
                cmd.EncryptionStatus = true;
                // The send result is ignored, but a failure reply still throws from
                // CheckGenericResponses.
                SendCommand(cmd);
                CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Get single routing
        /// </summary>
        /// <param name="denom">Denomination to get routing for</param>
        /// <param name="currency">The currency of the denomination</param>
        /// <returns>true if routing to payout, false if routing to stacker</returns>
        public override bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                // Unknown denominations report false, the same answer as stacker routing, without
                // contacting the unit.
                int index = GetCurrencyChannelValue(denom);
                if (index == 0)
                {
                    return false;
                }

                cmd.CommandData[0] = 0x3C;
                byte[] data = CHelpers.ConvertIntToBytes(denom * 100);
                Array.Copy(data, 0, cmd.CommandData, 1, data.Length);
                byte[] currencyData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyData, 0, cmd.CommandData, 5, currencyData.Length);
                cmd.CommandDataLength = 8;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData))
                {
                    return false;
                }

                // A 0 in byte 1 means payout routing, matching what SetRouting sends for set =
                // true.
                return cmd.ResponseData[1] == 0;
            }
        }

        /// <summary>
        /// Payout the selected amount
        /// </summary>
        /// <param name="sum">Amount to pay out</param>
        /// <param name="errorCode"></param>
        /// <param name="isRealPay">To dispense notes together to cashbox notes or to recycler</param>
        /// <param name="currency">The currency to be issued</param>
        /// <returns>The response result</returns>
        public override bool PayoutAmount(int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            // errorCode starts as NoError so it is assigned on every return path.
            lock (locker)
            {
                errorCode = PayoutAmountErrorCode.NoError;
                // Nine bytes, encrypted: command 0x33, the sum in hundredths at bytes 1 to 4 (500
                // becomes 50000), the currency name from byte 5, and at byte 8 an option byte that
                // is 0x58 when isRealPay is true and 0x19 otherwise.
                cmd.CommandData[0] = 0x33;
                byte[] data = CHelpers.ConvertIntToBytes(sum * 100);
                Array.Copy(data, 0, cmd.CommandData, 1, data.Length);
                byte[] currencyData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(currencyData, 0, cmd.CommandData, 5, currencyData.Length);
                cmd.CommandData[8] = isRealPay ? (byte)0x58 : (byte)0x19;
                cmd.CommandDataLength = 9;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                {
                    return false;
                }
                // A cannot-process reply is handled before CheckGenericResponses, which would
                // throw on it: byte 1 is cast to PayoutAmountErrorCode and false is returned.
                // Other failure replies still throw.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }
                // Returns true whenever the reply is not a known failure, even if
                // CheckGenericResponses returned false. Progress is reported later through the
                // dispensing and dispensed codes that Poll decodes.
                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Pay out amount with specified denominations
        /// </summary>
        /// <param name="denominations">Dictionary where Key is denomination, Value is amount</param>
        /// <param name="errorCode"></param>
        /// <param name="isRealPay">To dispense notes together to cashbox notes or to recycler</param>
        /// <param name="currency">The currency to be issued</param>
        /// <returns></returns>
        public override bool PayoutByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                int counter = 0;
                errorCode = PayoutAmountErrorCode.NoError;
                // Entries whose denomination has no channel are dropped silently before encoding.
                // More than 20 remaining entries throw ArgumentException before anything is sent.
                var deniminations = denominations.Where(x => GetCurrencyChannelValue(x.Key) != 0).ToList();
                if (deniminations == null || deniminations.Count > 20)
                {
                    throw new ArgumentException();
                }
                // Command 0x46, the entry count, then per entry: the first two bytes of
                // ConvertIntToBytes of the note count, the value in hundredths and the currency
                // name; the option byte comes last. With 4-byte values and a 3-letter currency,
                // two entries end at byte 19, putting the option byte at 20 and giving length 21;
                // twenty entries give length 183.
                cmd.CommandData[0] = 0x46;
                cmd.CommandData[1] = (byte)deniminations.Count;
                counter = 2;
                foreach (KeyValuePair<int, int> note in deniminations)
                {
                    byte[] data = CHelpers.ConvertIntToBytes(note.Value).Take(2).ToArray();
                    Array.Copy(data, 0, cmd.CommandData, counter, 2);
                    counter += 2;
                    data = CHelpers.ConvertIntToBytes(note.Key * 100);
                    Array.Copy(data, 0, cmd.CommandData, counter, data.Length);
                    counter += data.Length;
                    var curData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                    Array.Copy(curData, 0, cmd.CommandData, counter, curData.Length);
                    counter += curData.Length;
                }
                cmd.CommandData[counter] = isRealPay ? (byte)0x58 : (byte)0x19;
                cmd.CommandDataLength = (byte)(counter + 1);
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                {
                    return false;
                }
                // As in PayoutAmount, a cannot-process reply becomes an error code and false,
                // while other failure replies throw.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }
                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Floats the amount
        /// </summary>
        /// <param name="sum">Amoount to float out</param>
        /// <param name="minPayout">Minimum amount to be payed during float. 0 to ignore.</param>
        /// <param name="errorCode"></param>
        /// <param name="isRealPay">To dispense notes together to cashbox notes or to recycler</param>
        /// <param name="currency">The currency to be issued</param>
        /// <returns>The response result</returns>
        public override bool FloatAmount(int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                errorCode = PayoutAmountErrorCode.NoError;
                // Thirteen bytes, encrypted: command 0x3D, the minimum payout in hundredths at
                // bytes 1 to 4, the amount to float in hundredths at bytes 5 to 8, the currency
                // name from byte 9, and the option byte at 12. A minPayout of 0 is sent as zero.
                cmd.CommandData[0] = 0x3D;
                byte[] data = CHelpers.ConvertIntToBytes(minPayout * 100);
                Array.Copy(data, 0, cmd.CommandData, 1, data.Length);
                data = CHelpers.ConvertIntToBytes(sum * 100);
                Array.Copy(data, 0, cmd.CommandData, 5, data.Length);
                byte[] curData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                Array.Copy(curData, 0, cmd.CommandData, 9, curData.Length);
                cmd.CommandData[12] = isRealPay ? (byte)0x58 : (byte)0x19;
                cmd.CommandDataLength = 13;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                {
                    return false;
                }

                // A cannot-process reply becomes an error code and false, as in PayoutAmount.
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }

                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Floats the amount with specified denominations
        /// </summary>
        /// <param name="denominations">Dictionary where Key is denomination, Value is amount</param>
        /// <param name="errorCode"></param>
        /// <param name="isRealPay">To dispense notes together to cashbox notes or to recycler</param>
        /// <param name="currency">The currency to be issued</param>
        /// <returns></returns>
        public override bool FloatByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.RUB)
        {
            lock (locker)
            {
                int counter = 0;
                errorCode = PayoutAmountErrorCode.NoError;
                // Same filtering, 20-entry limit and encoding as PayoutByDenomination, with
                // command byte 0x44.
                var deniminations = denominations.Where(x => GetCurrencyChannelValue(x.Key) != 0).ToList();
                if (deniminations == null || deniminations.Count > 20)
                {
                    throw new ArgumentException();
                }

                cmd.CommandData[0] = 0x44;
                cmd.CommandData[1] = (byte)deniminations.Count;
                counter = 2;
                foreach (KeyValuePair<int, int> note in deniminations)
                {
                    byte[] data = CHelpers.ConvertIntToBytes(note.Value).Take(2).ToArray();
                    Array.Copy(data, 0, cmd.CommandData, counter, 2);
                    counter += 2;
                    data = CHelpers.ConvertIntToBytes(note.Key * 100);
                    Array.Copy(data, 0, cmd.CommandData, counter, data.Length);
                    counter += data.Length;
                    var curData = CHelpers.ConvertAsciiStrToByteArray(currency.ToString());
                    Array.Copy(curData, 0, cmd.CommandData, counter, curData.Length);
                    counter += curData.Length;
                }
                cmd.CommandData[counter] = isRealPay ? (byte)0x58 : (byte)0x19;
                cmd.CommandDataLength = (byte)(counter + 1);
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd))
                {
                    return false;
                }
                if (cmd.ResponseData[0] == 0xF5)
                {
                    errorCode = (PayoutAmountErrorCode)cmd.ResponseData[1];
                    return false;
                }
                CheckGenericResponses(cmd.ResponseData);
                return true;
            }
        }

        /// <summary>
        /// Returns a dictionary of notes and levels
        /// </summary>
        /// <returns></returns>
        public override Dictionary<int, int> GetAllLevelsNote()
        {
            lock (locker)
            {
                //Lock the bill validator and build the data in a temporary structure
                Dictionary<int, int> amount = new Dictionary<int, int>();

                // Command byte 0x22, unencrypted. A quiet send failure or an unrecognised status
                // returns an empty dictionary.
                cmd.CommandData[0] = 0x22;
                cmd.CommandDataLength = 1;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData))
                {
                    return amount;
                }

                // Byte 1 is the entry count n, followed by 9-byte entries from byte 2: a 2-byte
                // note count, a 4-byte value in hundredths and 3 more bytes. The bound s < n*9
                // admits exactly n entries; for n = 3, s = 2, 11 and 20. The result maps value/100
                // to note count, and a repeated value keeps its first count.
                byte cur_num = cmd.ResponseData[1];
                for (int s = 2; s < (cur_num * 9); s += 9)
                {
                    int amt = CHelpers.ConvertBytesToInt16(cmd.ResponseData, s);
                    int denom = CHelpers.ConvertBytesToInt32(cmd.ResponseData, s + 2) / 100;
                    if (!amount.ContainsKey(denom))
                    {
                        amount.Add(denom, amt);
                    }
                }

                return amount;
            }
        }

        /// <summary>
        /// Empty notes from payout device
        /// </summary>
        /// <returns>bool response</returns>
        public override bool EmptyAll()
        {
            lock (locker)
            {
                // Encrypted command byte 0x3F. Returns true only for an OK reply; Poll reports the
                // progress as CashboxEmptying and CashboxEmptied.
                cmd.CommandData[0] = 0x3F;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;
                if (!SendCommand(cmd))
                {
                    return false;
                }
                return CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Smart empty notes from payout device
        /// </summary>
        /// <returns>bool response</returns>
        public override bool SmartEmpty()
        {
            lock (locker)
            {
                // Encrypted command byte 0x52. Poll reports the progress from the smart-emptying
                // and smart-emptied codes as HopperDispense and HopperStored.
                cmd.CommandData[0] = 0x52;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;
                if (!SendCommand(cmd))
                {
                    return false;
                }
                return CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Stops payout device during payout process
        /// </summary>
        /// <returns>bool response</returns>
        public override bool HaltPayout()
        {
            lock (locker)
            {
                // Encrypted command byte 0x38, with the same return rules as EmptyAll.
                cmd.CommandData[0] = 0x38;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;
                if (!SendCommand(cmd))
                {
                    return false;
                }
                return CheckGenericResponses(cmd.ResponseData);
            }
        }

        /// <summary>
        /// Get all cashbox payout operation data
        /// </summary>
        /// <returns></returns>
        public override List<BillsInfo> CashboxPayoutOperationData()
        {
            lock (locker)
            {
                List<BillsInfo> bills = new List<BillsInfo>();

                // Encrypted command byte 0x53. The reply has the same counted 9-byte layout as
                // GetAllLevelsNote; here the currency text at s+6 is kept for each entry, and
                // repeated denominations are not merged.
                cmd.CommandData[0] = 0x53;
                cmd.CommandDataLength = 1;
                cmd.EncryptionStatus = true;

                if (!SendCommand(cmd) || !CheckGenericResponses(cmd.ResponseData))
                {
                    return bills;
                }

                byte count = cmd.ResponseData[1];
                for (int s = 2; s < (count * 9); s += 9)
                {
                    int amt = CHelpers.ConvertBytesToInt16(cmd.ResponseData, s);
                    int denom = CHelpers.ConvertBytesToInt32(cmd.ResponseData, s + 2) / 100;
                    var currency = new Currency()
                    {
                        CurrencyShortName = CHelpers.ConvertByteArrayToAsciiStr(cmd.ResponseData, s + 6, 3)
                    };
                    bills.Add(new BillsInfo()
                    {
                        Denomination = denom,
                        BillsCount = amt,
                        Currency = currency
                    });
                }

                return bills;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Thread proc to read data from Validator
        /// </summary>
        private void PollThreadProc()
        {
            // Runs on the dedicated poll thread until m_ExitEvent is set. counter counts
            // consecutive failed polls. outBillInfo is the fallback bill for BillStacked and is
            // cleared after stack, transfer and bezel events. validatorCurState and data hold the
            // last state and data passed to listeners, so repeats can be suppressed.
            int counter = 0;
            BillInfo outBillInfo = new BillInfo();
            var validatorCurState = default(ValidatorState);
            DateTime resetedTime = DateTime.MinValue;
            object data = null;
            while (true)
            {
                // WaitOne doubles as the poll interval; it returns true, ending the loop, only
                // once the exit event is set. The wait happens outside locker, so commands from
                // other threads run between passes.
                if (m_ExitEvent.WaitOne(300))
                {
                    break;
                }

                // Each pass holds locker for the rest of the cycle.
                lock (locker)
                {
                    // Starts at the enum default. Poll overwrites it with the cached or decoded
                    // state, and sets it back to the default when the poll command fails to send.
                    ValidatorState validatorNewState = 0;
                    object newData = null;
                    List<PollResponse> newData2 = new List<PollResponse>();

                    try
                    {
                        Poll(ref validatorNewState, ref newData, ref newData2);
                        counter = 0;
                    }
                    catch
                    {
                        // Exceptions from Poll, such as failure replies and send failures, are
                        // only counted here.
                        counter++;
                    }

                    // After more than 10 consecutive failed passes, the port is reopened and the
                    // unit reset, but at most once every 2 minutes; resetedTime starts at
                    // MinValue, so the first recovery runs at once. Within that window, a pass
                    // that still has too many failures ends here without raising events. A
                    // successful recovery clears the count; an exception from it is swallowed.
                    if (counter > 10)
                    {
                        try
                        {
                            if (resetedTime.AddMinutes(2) > DateTime.Now)
                            {
                                continue;
                            }
                            resetedTime = DateTime.Now;
                            OpenComPort(PortName, BoundRate);
                            Reset();
                            counter = 0;
                        }
                        catch { }
                    }

                    // While polling is paused after a note read or HoldBill, Poll keeps returning
                    // the cached state, so the state stays the same and IdlingTime drops once per
                    // pass; at 0, polling resumes. It goes back to 100 whenever a state is
                    // reported.
                    if (validatorNewState == ValidatorState.EscrowPositionBillStacked || validatorNewState == validatorCurState)
                    {
                        IdlingTime--;
                        if (IdlingTime <= 0)
                        {
                            NeedToSendPoll = true;
                        }
                    }

                    // When a reply holds several events and the first one repeats the current
                    // state, the leading repeats are dropped and the first different event becomes
                    // the new state. For example, a current state of Idling with events [Idling,
                    // AcceptingBill] leaves [AcceptingBill] and the state AcceptingBill.
                    if (newData2.Count > 1 && validatorNewState == validatorCurState)
                    {
                        int deleteIndex = 0;
                        foreach (var item in newData2)
                        {
                            if (item.ValidatorState != validatorCurState)
                            {
                                validatorNewState = item.ValidatorState;
                                break;
                            }
                            deleteIndex++;
                        }
                        newData2 = new List<PollResponse>(newData2.Skip(deleteIndex));
                    }

                    // Returned and rejected notes are followed by a synthetic Idling event.
                    ValidatorState[] validatorBeforeIdleStates = { ValidatorState.EscrowPositionBillReturned, ValidatorState.RejectedBill };
                    // Three cases turn the pass into Idling. The first is a disabled report while
                    // the cached state is Idling. The second is a repeated state that is
                    // BillStacked, or one that arrives while any event is a returned or rejected
                    // note. The third is a reply made only of returned and rejected events. The
                    // entry matching the new state is removed, and Idling is appended and becomes
                    // the new state.
                    if ((CurrentState == ValidatorState.Idling && validatorNewState == ValidatorState.UnitDisabled)
                        || (validatorCurState == validatorNewState && (validatorNewState == ValidatorState.BillStacked || newData2.Any(x => validatorBeforeIdleStates.Contains(x.ValidatorState))))
                        || (newData2.Count > 0 && newData2.All(x => validatorBeforeIdleStates.Contains(x.ValidatorState))))
                    {
                        var data2 = newData2.FirstOrDefault(x => x.ValidatorState == validatorNewState);
                        newData2.Remove(data2);
                        newData2.Add(new PollResponse(ValidatorState.Idling));
                        validatorNewState = ValidatorState.Idling;
                    }

                    //for those states we receive only one message
                    if (validatorNewState == validatorCurState
                        && ((newData == null
                        || (newData != null && newData.Equals(data ?? new object())))
                        && !AllowMultiStates.Contains(validatorNewState))
                        || (validatorCurState == ValidatorState.BillStacked
                        && validatorNewState == ValidatorState.EscrowPositionBillStacking))
                    {
                        // A state that repeats with equal or no data is raised only once unless it
                        // is in AllowMultiStates, and a Stacking event right after BillStacked is
                        // dropped too. With fewer than two events, the pass ends here without
                        // raising anything. Otherwise the matching event is removed, and the next
                        // one supplies the new state and data.
                        if (newData2.Count < 2)
                        {
                            continue;
                        }

                        var data2 = newData2.FirstOrDefault(x => x.ValidatorState == validatorNewState);
                        newData2.Remove(data2);
                        var data3 = newData2.FirstOrDefault();
                        validatorNewState = data3.ValidatorState;
                        newData = data3.Data;
                    }

                    // Logs the chosen state and the remaining event list once for each pass that
                    // gets this far.
                    log.Information($"ValidatorNewState: {validatorNewState}. STATES: {string.Join(", ", newData2.Select(x => x.ValidatorState.ToString()).ToArray())}.");

                    // From here the chosen state is committed. It is remembered for repeat checks
                    // and published through CurrentState, and the IdlingTime countdown restarts.
                    validatorCurState = validatorNewState;
                    data = newData;
                    _mValidatorCurState = validatorNewState;
                    IdlingTime = 100;

                    // The first event's state is overwritten with the chosen state while its data
                    // is kept, so the chosen state is always raised first. An empty list gets a
                    // bare event for it.
                    if (newData2.Any())
                    {
                        newData2.FirstOrDefault().ValidatorState = validatorNewState;
                    }
                    else
                    {
                        newData2.Add(new PollResponse(validatorNewState));
                    }
                    // Events are raised in list order, and Stacking events are skipped when the
                    // chosen state is BillStacked. Events are posted through m_AsyncOperation when
                    // m_CallEventsAsync is true; otherwise the On... handlers run on this thread
                    // while locker is held.
                    foreach (var item in newData2)
                    {
                        if (!(validatorNewState == ValidatorState.BillStacked && item.ValidatorState == ValidatorState.EscrowPositionBillStacking))
                        {
                            switch (item.ValidatorState)
                            {
                                // No event is raised for these three states.
                                case ValidatorState.GeneralFailure:
                                    break;
                                case ValidatorState.IntoStoreAtResetStartupSequence:
                                    break;
                                case ValidatorState.ChannelDisabled:
                                    break;
                                case ValidatorState.PowerUp:
                                    // The three power-up states raise the same event with
                                    // different PowerUpEventArgs flags: (false, false), (true,
                                    // false) and (false, true).
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnPowerUpCallback, new PowerUpEventArgs(false, false));
                                    }
                                    else
                                    {
                                        OnPowerUp(new PowerUpEventArgs(false, false));
                                    }
                                    break;
                                case ValidatorState.PowerUpWithNoteInStacker:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnPowerUpCallback, new PowerUpEventArgs(true, false));
                                    }
                                    else
                                    {
                                        OnPowerUp(new PowerUpEventArgs(true, false));
                                    }
                                    break;
                                case ValidatorState.PowerUpWithNoteInEscrow:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnPowerUpCallback, new PowerUpEventArgs(false, true));
                                    }
                                    else
                                    {
                                        OnPowerUp(new PowerUpEventArgs(false, true));
                                    }
                                    break;
                                // Raised for slave reset and cashbox replaced. On the direct path,
                                // the overridden OnInitializing re-sends the inhibit mask.
                                case ValidatorState.Initializing:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnInitializingCallback, null);
                                    }
                                    else
                                    {
                                        OnInitializing();
                                    }
                                    break;
                                case ValidatorState.Idling:

                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnIdlingCallback, null);
                                    }
                                    else
                                    {
                                        OnIdling();
                                    }
                                    break;
                                case ValidatorState.AcceptingBill:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                                    }
                                    else
                                    {
                                        OnAcceptingBill();
                                    }
                                    break;
                                case ValidatorState.EscrowPositionBillStacking: //Stacking Bank note
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnStackingBillCallback, null);
                                    }
                                    else
                                    {
                                        OnStackingBill();
                                    }
                                    break;
                                case ValidatorState.RejectingBill: //Rejecting Bank note
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnReturningBillCallback, null);
                                    }
                                    else
                                    {
                                        OnReturningBill();
                                    }
                                    break;
                                case ValidatorState.UnitDisabled:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnDisabledCallback, null);
                                    }
                                    else
                                    {
                                        OnDisabled();
                                    }
                                    break;
                                case ValidatorState.Holding:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
                                    }
                                    else
                                    {
                                        OnHoldingBill();
                                    }
                                    break;

                                case ValidatorState.Busy:
                                    // The Busy data is multiplied by 100 before it goes into
                                    // BusyEventArgs.
                                    var busyArgs = new BusyEventArgs((ulong)(Convert.ToInt32(item.Data) * 100));
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBusyCallback, busyArgs);
                                    }
                                    else
                                    {
                                        OnBusy(busyArgs);
                                    }
                                    break;
                                case ValidatorState.RejectedBill:
                                    // The data is the rejection byte QueryRejection returned, cast
                                    // to ValidatorRejectCode.
                                    var rejectArgs = new RejectingBillEventArgs((ValidatorRejectCode)Convert.ToInt32(item.Data));
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnRejectingBillCallback, rejectArgs);
                                    }
                                    else
                                    {
                                        OnRejectingBill(rejectArgs);
                                    }
                                    break;
                                case ValidatorState.CashboxFull:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                                    }
                                    else
                                    {
                                        OnCassetteFull();
                                    }
                                    break;
                                case ValidatorState.CashboxRemoved: //Cashbox Removed case
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
                                    }
                                    else
                                    {
                                        OnCassetteRemoved();
                                    }
                                    break;
                                case ValidatorState.FraudFailure: //Fraud case
                                    // FraudFailure, decoded from code 0xE9, sets the first
                                    // BillJammedEventArgs flag; NonFraudFailure, from 0xEA, sets
                                    // the second.
                                    var jamFEventArgs = new BillJammedEventArgs(true, false);
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillJammedCallback, jamFEventArgs);
                                    }
                                    else
                                    {
                                        OnBillJammed(jamFEventArgs);
                                    }
                                    break;
                                case ValidatorState.NonFraudFailure:
                                    var jamNEventArgs = new BillJammedEventArgs(false, true);
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillJammedCallback, jamNEventArgs);
                                    }
                                    else
                                    {
                                        OnBillJammed(jamNEventArgs);
                                    }
                                    break;
                                case ValidatorState.CashboxPartiallyRemoved: //Detected Cheating event
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnCheatedCallback, null);
                                    }
                                    else
                                    {
                                        OnCheated();
                                    }
                                    break;
                                case ValidatorState.StoringPosition:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnPauseCallback, null);
                                    }
                                    else
                                    {
                                        OnPause();
                                    }
                                    break;
                                case ValidatorState.TransportMotorFailure:
                                    // The byte that followed the channel-disable code is cast to
                                    // ValidatorFailureCode.
                                    var failureArgs = new FailureEventArgs((ValidatorFailureCode)Convert.ToInt32(item.Data));
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnFailureCallback, failureArgs);
                                    }
                                    else
                                    {
                                        OnFailure(failureArgs);
                                    }
                                    break;
                                case ValidatorState.EscrowPositionBillStacked:
                                    // The data is used as a 1-based channel index. An index with
                                    // no table entry falls back to an empty BillInfo with default
                                    // denomination and currency.
                                    var bi = GetBillInfo(Convert.ToInt32(item.Data)) ?? new BillInfo();
                                    var escrowArgs = new EscrowBillEventArgs(bi.UlDenomination, bi.ValidatorCurrency);
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnEscrowBillCallback, escrowArgs);
                                    }
                                    else
                                    {
                                        OnEscrowBill(escrowArgs);
                                    }
                                    break;
                                case ValidatorState.BillStacked:
                                    // Same 1-based lookup. A miss falls back to outBillInfo, and
                                    // because outBillInfo is set to null after the first stack
                                    // event, later misses get a fresh BillInfo. The currency comes
                                    // straight from the table entry.
                                    var b = (GetBillInfo(Convert.ToInt32(item.Data)) ?? outBillInfo) ?? new BillInfo();
                                    var args = new BillStackedEventArgs(b.UlDenomination, b.ValidatorCurrency, BillType.Normal, false);
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillStackedCallback, args);
                                    }
                                    else
                                    {
                                        OnBillStacked(args);
                                    }
                                    outBillInfo = null;
                                    break;
                                case ValidatorState.LastBillTransferedToStacker:
                                    // A missing or mismatched payload becomes a zero-value
                                    // notification instead of null.
                                    var bill = item.Data as BillTransferedToStackerEventArgs ?? new BillTransferedToStackerEventArgs(0m, default(ValidatorCurrency), BillType.Normal);

                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillTransferedToStackerback, bill);
                                    }
                                    else
                                    {
                                        OnBillTransferedToStacker(bill);
                                    }

                                    outBillInfo = null;
                                    break;

                                case ValidatorState.EscrowPositionBillReturned:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
                                    }
                                    else
                                    {
                                        OnBillReturned();
                                    }
                                    break;
                                case ValidatorState.BillDispensed:
                                    // Dispensed, dispensing, floated, floating, smart-empty, jam
                                    // and reset-time events all wrap their numeric data as a
                                    // single RUB BillInfo denomination inside
                                    // DispensingBillEventArgs.
                                    var dispensedBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var dispensedArgs = new DispensingBillEventArgs(new List<BillInfo>() { dispensedBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillDispensedCallback, dispensedArgs);
                                    }
                                    else
                                    {
                                        OnBillDispensed(dispensedArgs);
                                    }
                                    break;
                                case ValidatorState.BillDispensing:
                                    var dispensingBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var dispensingArgs = new DispensingBillEventArgs(new List<BillInfo>() { dispensingBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnBillDispensingCallback, dispensingArgs);
                                    }
                                    else
                                    {
                                        OnBillDispensing(dispensingArgs);
                                    }
                                    break;
                                case ValidatorState.BillFloated:
                                    var floatedBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var floatedArgs = new DispensingBillEventArgs(new List<BillInfo>() { floatedBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnFloatedCallback, floatedArgs);
                                    }
                                    else
                                    {
                                        OnFloated(floatedArgs);
                                    }
                                    break;
                                case ValidatorState.BillFloating:
                                    var floatingBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var floatingArgs = new DispensingBillEventArgs(new List<BillInfo>() { floatingBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnFloatingCallback, floatingArgs);
                                    }
                                    else
                                    {
                                        OnFloating(floatingArgs);
                                    }
                                    break;
                                case ValidatorState.CashboxEmptying:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnEmptyingCallback, null);
                                    }
                                    else
                                    {
                                        OnEmptying();
                                    }
                                    break;
                                case ValidatorState.CashboxEmptied:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnEmptiedCallback, null);
                                    }
                                    else
                                    {
                                        OnEmptied();
                                    }
                                    break;
                                case ValidatorState.HopperDispense:
                                    var hopperDispenseBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var hopperDispenseArgs = new DispensingBillEventArgs(new List<BillInfo>() { hopperDispenseBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnSmartEmptyingCallback, hopperDispenseArgs);
                                    }
                                    else
                                    {
                                        OnSmartEmptying(hopperDispenseArgs);
                                    }
                                    break;
                                case ValidatorState.HopperStored:
                                    var hopperStoredBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var hopperStoredArgs = new DispensingBillEventArgs(new List<BillInfo>() { hopperStoredBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnSmartEmptiedCallback, hopperStoredArgs);
                                    }
                                    else
                                    {
                                        OnSmartEmptied(hopperStoredArgs);
                                    }
                                    break;
                                case ValidatorState.HopperJammed:
                                    var hopperJammedBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var hopperJammedArgs = new DispensingBillEventArgs(new List<BillInfo>() { hopperJammedBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnHopperJammedCallback, hopperJammedArgs);
                                    }
                                    else
                                    {
                                        OnHopperJammed(hopperJammedArgs);
                                    }
                                    break;
                                case ValidatorState.IncompletePayout: //Data - List<IncompeltePayout>
                                    // A payload that is not a list becomes an empty list, so
                                    // handlers always receive a non-null Incompletes.
                                    var incompletePayouts = item.Data as List<IncompletePayout> ?? new List<IncompletePayout>();
                                    var incompletePayoutArgs = new IncompleteEventArgs { Incompletes = incompletePayouts };

                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnIncompletePayoutCallback, incompletePayoutArgs);
                                    }
                                    else
                                    {
                                        OnIncompletePayout(incompletePayoutArgs);
                                    }
                                    break;
                                case ValidatorState.IncompleteFloat: //Data - List<IncompeltePayout>
                                    var incompleteFloats = item.Data as List<IncompletePayout> ?? new List<IncompletePayout>();
                                    var incompleteFloatArgs = new IncompleteEventArgs { Incompletes = incompleteFloats };

                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnIncompleteFloatCallback, incompleteFloatArgs);
                                    }
                                    else
                                    {
                                        OnIncompleteFloat(incompleteFloatArgs);
                                    }
                                    break;
                                case ValidatorState.NoteHeldInBezel:
                                    // The payload is passed on as-is; if it is not
                                    // NoteHeldInBezelEventArgs, the handler receives null.
                                    var noteHeldInBezelArgs = item.Data as NoteHeldInBezelEventArgs;
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnNoteHeldInBezelCallback, noteHeldInBezelArgs);
                                    }
                                    else
                                    {
                                        OnNoteHeldInBezel(noteHeldInBezelArgs);
                                    }
                                    outBillInfo = null;
                                    break;
                                case ValidatorState.NoteStoredAsPartOfFloat:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnNoteStoredCallback, null);
                                    }
                                    else
                                    {
                                        OnNoteStored();
                                    }
                                    break;
                                case ValidatorState.JamRecovery:
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnJamRecoveryCallback, null);
                                    }
                                    else
                                    {
                                        OnJamRecovery();
                                    }
                                    break;
                                case ValidatorState.ErrorDuringPayout:
                                    //data as ErrorDuringPayoutEventArgs
                                    var errorDuringPayoutArgs = item.Data as ErrorDuringPayoutEventArgs;
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnErrorDuringPayoutCallback, errorDuringPayoutArgs);
                                    }
                                    else
                                    {
                                        OnErrorDuringPayout(errorDuringPayoutArgs);
                                    }
                                    break;
                                case ValidatorState.NoteIntoStoreAtReset:
                                    // For the reset-time events, the data is the reported value
                                    // divided by 100, and it is placed in UlDenomination.
                                    var storedAtResetBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var storedAtResetArgs = new DispensingBillEventArgs(new List<BillInfo>() { storedAtResetBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnNoteIntoStoreAtResetCallback, storedAtResetArgs);
                                    }
                                    else
                                    {
                                        OnNoteIntoStoreAtReset(storedAtResetArgs);
                                    }
                                    break;
                                case ValidatorState.NoteIntoStackerAtReset:
                                    var stackedAtResetBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var stackedAtResetArgs = new DispensingBillEventArgs(new List<BillInfo>() { stackedAtResetBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnNoteIntoStackerAtResetCallback, stackedAtResetArgs);
                                    }
                                    else
                                    {
                                        OnNoteIntoStackerAtReset(stackedAtResetArgs);
                                    }
                                    break;
                                case ValidatorState.NoteDispensedAtReset:
                                    var dispensedAtResetBill = new BillInfo
                                    {
                                        UlDenomination = Convert.ToUInt64(item.Data),
                                        ValidatorCurrency = ValidatorCurrency.RUB
                                    };
                                    var dispensedAtResetArgs = new DispensingBillEventArgs(new List<BillInfo>() { dispensedAtResetBill });
                                    if (m_CallEventsAsync)
                                    {
                                        m_AsyncOperation.Post(m_OnNoteDispensedAtResetCallback, dispensedAtResetArgs);
                                    }
                                    else
                                    {
                                        OnNoteDispensedAtReset(dispensedAtResetArgs);
                                    }
                                    break;
                            }// End Switch
                        }
                    }
                }
            }
        }
    }
}
