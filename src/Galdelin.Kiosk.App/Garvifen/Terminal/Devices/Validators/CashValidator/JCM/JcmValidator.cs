/*
 * Drives a note acceptor over a serial link with framed request and reply messages. Each command
 * becomes a frame of sync byte, length, command code, optional data and a 16-bit checksum; it is
 * written to the port and answered by one reply frame, which is read, checked and cut down to its
 * status code and data. Detect and Open find and open the port, identify the device and fill a
 * fixed ten-entry bill table, then start a polling thread that asks for status between 100 ms
 * waits and turns state changes into events. Every exchange locks m_ComPort, so calls from callers
 * and from the polling thread never interleave on the wire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Serilog;
using ILogger = Serilog.ILogger;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Galdelin.Kiosk.Utilities;
using Utilities;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Galdelin.Kiosk.Interfaces.Exceptions;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.JCM
{
    /// <summary>
    /// Validator data structures and code defs
    /// </summary>  

    /// <summary>
    /// Validator command code
    /// </summary>
    enum JcmCommand
    {
        /// <summary>
        /// Each value is cast to a byte and sent as the command byte of a frame; CreateCommand
        /// refuses any value not declared here by checking it with Enum.IsDefined.
        /// </summary>
        Reset = 0x40,
        Stack1 = 0x41,
        Stack2 = 0x42,
        Return = 0x43,
        Hold = 0x44,
        Wait = 0x45,
        Inhibit = 0x46,
        Ack = 0x47,
        GetStatus = 0x80,
        BarCode = 0x81,
        CardData = 0x82,
        BillTable = 0x83,
        ToPersist = 0x84,
        FromPersist = 0x85,
        DnlStart = 0x86,
        DnlData = 0x87,
        DnlVerify = 0x88,
        DnlStart2 = 0x89,
        DnlData2 = 0x8a,
        DnlVerify2 = 0x8b,
        DnlAlgorithm = 0x8c,
        DnlAlgorithm2 = 0x8d,
        DnlComplete = 0x8e,
        OptionalFunction = 0x8f,
        VersionRequest = 0x88,
    }

    /// <summary>
    /// Validator responce header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    struct Rsphdr
    {
        /// <summary>
        /// Sync charactor (CCTALK_SYNC)
        /// </summary>
        public byte sync;

        /// <summary>
        /// Message length including data, checksum, destination, source, command
        /// </summary>
        public byte len;

        /// <summary>
        /// The response code.
        /// </summary> 
        public byte rsp;
    }

    /// <summary>
    /// Validator command
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    struct Cmdhdr
    {
        /// <summary>
        /// Sync charactor (CCTALK_SYNC)
        /// </summary>
        public byte sync;

        /// <summary>
        /// Message length including data, checksum, destination, source, command
        /// </summary>
        public byte len;

        /// <summary>
        /// Command code (JcmCommand)
        /// </summary>
        public byte cmd;

    }

    /// <summary>
    /// Validator internal state
    /// </summary>
    enum JcmValidatorState : byte
    {
        /// <summary>
        /// Power up
        /// </summary>
        PowerUp = 0x10,

        /// <summary>
        /// Power up with Bill in Acceptor
        /// </summary>
        PowerUpWithBillInAcceptor = 0x11,

        /// <summary>
        /// Power up with Bill in Stacker
        /// </summary>
        PowerUpWithBillInStacker = 0x12,
        
        /// <summary>
        /// Init
        /// </summary>
        Initializing = 0x13,      
        
        /// <summary>
        /// Idling/Enabled
        /// </summary>
        Enable = 0x14,

        /// <summary>
        /// Accepting
        /// </summary>
        Accepting = 0x15,

        /// <summary>
        /// Escrow Position
        /// </summary> 
        Escrow = 0x80,

        /// <summary>
        /// Stacking
        /// </summary> 
        Stacking = 0x17,

        /// <summary>
        /// Vend Valid
        /// </summary>
        VendValid = 0x16,

        /// <summary>
        /// Stacked
        /// </summary>
        Stacked = 0x81,

        /// <summary>
        /// Rejectiong
        /// </summary>
        Rejecting = 0x1C,

        /// <summary>
        /// Returning
        /// </summary>
        Returning = 0x18,

        /// <summary>
        /// Holding
        /// </summary>
        Holding = 0x1A,

        /// <summary>
        /// Disabled
        /// </summary>
        Disabled = 0x19,

        /// <summary>
        /// Busy
        /// </summary>
        Busy = 0x1B,

        /// <summary>
        /// End Busy
        /// </summary>
        EndBusy = 0x1D,

        /// <summary>
        /// Stacker full
        /// </summary>
        StackerFull = 0x41,

        /// <summary>
        /// Stacker open
        /// </summary>
        StackerOpen = 0x42,

        /// <summary>
        /// Jam in Accepter
        /// </summary>
        JamInAcceptor = 0x43,

        /// <summary>
        /// Jam in Stacker
        /// </summary>
        JamInStacker = 0x44,

        /// <summary>
        /// Bill cheated
        /// </summary>
        Cheated = 0x45,

        /// <summary>
        /// Pause
        /// </summary>
        Pause = 0x46,

        /// <summary>
        /// Failure
        /// </summary>
        Failure = 0x47,

        /// <summary>
        /// The communication error.
        /// </summary>
        CommunicationError = 0xF0
    }

    /// <summary>
    /// Keeps the serial port in m_ComPort, which is also the lock for every exchange, the bill
    /// table in m_MapBillTab keyed by the device's bill code, and the last polled state in
    /// _mValidatorCurState, which only the polling thread writes.
    /// </summary>
    public class JcmValidator : BaseValidator, Interfaces.CashValidator.ICashValidator, Interfaces.CashValidator.IBaseCashValidator
    {
        #region Base functions
        #region Properties
        /// <summary>
        /// True if the device is accepted cash. False if device is paused
        /// </summary>
        /// <returns></returns>
        public override bool IsOpen
        {
            // Open only when the port object exists and is open; Open uses this to skip detection
            // and a second polling thread when already connected.
            get { return m_ComPort != null && m_ComPort.IsOpen; }
        }

        /// <summary>
        /// Return the validator type
        /// </summary>
        /// <returns></returns>
        public override Interfaces.CashValidator.Enums.Validators ValidatorType
        {
            // Fixed identity that lets callers tell this driver apart from the other validator
            // types.
            get { return Interfaces.CashValidator.Enums.Validators.Jcm; }
        }

        /// <summary>
        /// Name of the port that is used to communicate with validator.
        /// -1 means that port will be auto detected
        /// </summary>
        [DefaultValue("-1")]
        public override string PortName
        {
            get
            {
                // While connected, the live port's name is returned, which after auto-detection is
                // also the stored name; while closed, the stored setting is returned, possibly
                // "-1".
                if (m_ComPort.IsOpen)
                {
                    return m_ComPort.PortName;
                }
                else
                {
                    return m_PortName;
                }
            }
            set
            {
                // Takes effect only at the next Detect, which reads m_PortName to choose between
                // one fixed port and scanning every port.
                m_PortName = value;
            }
        }

        /// <summary>
        /// The port baud rate
        /// </summary>
        [DefaultValue(9600)]
        public int BaudRate
        {
            get
            {
                return m_BaudRate;
            }
            set
            {
                // The value is always stored so OpenSerialPort applies it on the next open; it is
                // pushed to the port at once only when the port is already open.
                if (m_ComPort.IsOpen)
                {
                    m_BaudRate = value;
                    m_ComPort.BaudRate = value;
                }
                else
                {
                    m_BaudRate = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds that are allowed to elapse after a read operation begins
        /// </summary>
        [DefaultValue(1000)]
        public int ReadTimeout
        {
            get
            {
                return m_ReadTimeout;
            }
            set
            {
                // Stored for the next open and, if the port is open, applied now; it bounds each
                // Read call in ReadFromSerialPort, so it sets how long a silent device can stall a
                // poll.
                if (m_ComPort.IsOpen)
                {
                    m_ReadTimeout = value;
                    m_ComPort.ReadTimeout = value;
                }
                else
                {
                    m_ReadTimeout = value;
                }
            }
        }

        /// <summary>
        /// The write timeout
        /// </summary>
        [Description("The write timeout in milliseconds")]
        [Category("Serial Port")]
        [Browsable(true)]
        [DefaultValue(1000)]
        public int WriteTimeout
        {
            get
            {
                return m_WriteTimeout;
            }
            set
            {
                // Same pattern as the read timeout: stored always, applied to the live port only
                // while it is open; WriteToSerialPort turns an expired write into ProblemWriting.
                if (m_ComPort.IsOpen)
                {
                    m_WriteTimeout = value;
                    m_ComPort.WriteTimeout = value;
                }
                else
                {
                    m_WriteTimeout = value;
                }
            }
        }

        /// <summary>
        /// Invokes a delegate on the thread or context appropriate for the application model
        /// </summary>
        [Description("Invokes a delegate on the thread or context appropriate for the application model")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool CallEventsAsync
        {
            get
            {
                return m_CallEventsAsync;
            }
            set
            {
                // When true the polling thread posts events through m_AsyncOperation with the
                // matching callback; when false it raises them directly on the polling thread, so
                // handlers run there and delay the next poll.
                m_CallEventsAsync = value;
            }
        }

        /// <summary>
        /// Return current validator status code
        /// </summary>
        public override ValidatorState CurrentState
        {
            // Changed only by the polling thread when the polled state or data byte changes;
            // failed polls leave the last good value in place.
            get { return _mValidatorCurState; }
        }

        /// <summary>
        /// Returns validator part number
        /// </summary>
        public override string PartNumber
        {
            // Decodes the bytes before the first 'I' byte of the version reply as ASCII, trims
            // NUL, space and '?' from both ends, and prefixes the result with "JCM ".
            get { return string.Format("JCM {0}", 
                ByteArrayToString(m_PartNum, 0, Array.IndexOf(m_PartNum, (byte)'I'), Encoding.ASCII)); }
        }

        /// <summary>
        /// Returns validator serial number
        /// </summary>
        public override string SerialNumber
        {
            // All bytes of m_SerialNum are decoded, with NUL, space and '?' stripped from both
            // ends by ByteArrayToString.
            get { return ByteArrayToString(m_SerialNum, 0, m_SerialNum.Length, Encoding.ASCII); }
        }

        /// <summary>
        /// Returns validator asset number
        /// </summary>
        [Browsable(false)]
        public override byte[] AssetNumber
        {
            // Returns the stored array itself, so a caller that changes its contents changes what
            // this property returns afterwards.
            get { return m_AssetNum; }
        }

        /// <summary>
        /// Return the maximum number of bill that can be store in the validator
        /// </summary>
        public override int MaxBillIndex
        {
            // Equals the number of table entries, 10 after InitializeBillTable; GetBillIndex also
            // returns this count as its not-found value.
            get { return m_MapBillTab.Count; }
        }
        #endregion Properties

        #region Validator functions

        /// <summary>
        /// Open the port and connnect to the device
        /// </summary>
        public override void Open()
        {
            // Does nothing when the port is already open, so a second call starts no second
            // polling thread.
            if (!IsOpen)
            {
                // Detect throws ValidatorNotDetected when no port answers, so neither the table
                // nor the thread is set up; the table is filled before the thread starts because
                // the thread's Escrow handling looks bills up in it.
                Detect();
                // Initial bill table
                InitializeBillTable();

                // Start the thread that polls the validators
                m_PollThread = new Thread(new ThreadStart(PollThreadProc)) { Name = "Japan CashMachine" };
                // Apartment state is set only on Windows, because .NET does not support setting it
                // on other platforms.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    m_PollThread.SetApartmentState(ApartmentState.STA);
                // The thread loops until m_ExitEvent is signalled; it is a foreground thread by
                // default, so it keeps the process alive until then.
                m_PollThread.Start();
            }
        }

        /// <summary>
        /// Reset the device
        /// </summary>
        public override void Reset()
        {
            // The device's reply is read and discarded; a missing or corrupt reply surfaces as a
            // ValidatorException from SendCommand.
            lock (m_ComPort)
            {
                SendCommand(JcmCommand.Reset);
            }
        }

        /// <summary>
        /// Disable bill validations
        /// </summary>
        public override void Disable()
        {
            lock (m_ComPort)
            {
                // Inhibit with data byte 0x01 stops acceptance; Enable sends the same command with
                // a zero byte.
                SendCommand(JcmCommand.Inhibit, new byte[] { 0x01 });
            }
        }

        /// <summary>
        /// Enable bill validations
        /// </summary>
        public override void Enable(bool bEscrow)
        {
            lock (m_ComPort)
            {
                // new byte[1] holds a single zero byte, so this is the Inhibit command with
                // acceptance switched back on.
                SendCommand(JcmCommand.Inhibit, new byte[1]);
            }
        }

        /// <summary>
        /// Stack the bill into the cash box
        /// </summary>
        public override void StackBill()
        {
            lock (m_ComPort)
            {
                // Meant for a note held in escrow; the polling thread later sees the stacked state
                // and raises BillStacked from the note it remembered at escrow.
                SendCommand(JcmCommand.Stack1);
            }
        }

        /// <summary>
        /// Return the bill that currently in the escrow postion to the user
        /// </summary>
        public override void ReturnBill()
        {
            lock (m_ComPort)
            {
                // Returns the escrow note; the polling thread reports the ReturningBill state when
                // the device enters it.
                SendCommand(JcmCommand.Return);
            }
        }

        /// <summary>
        /// Cancel a bill amount that oviously accepted  by the validator. The validator must be in ESCROW state
        /// </summary>
        public override void HoldBill()
        {
            lock (m_ComPort)
            {
                // The polling thread raises HoldingBill when the device reports the holding state
                // after this command.
                SendCommand(JcmCommand.Hold);
            }
        }

        /// <summary>
        /// Returns true is the device supports the bill
        /// </summary>
        /// <param name="index">bill index</param>
        /// <returns></returns>
        public override bool IsBillSupported(int index)
        {
            // The lock serialises table reads with the polling thread and with commands, even
            // though no bytes are exchanged here.
            lock (m_ComPort)
            {
                bool bSupported = false;

                // Both checks must pass: the index may not exceed the largest table key and it must be a
                // key of m_MapBillTab; any other index gives false, not an exception.
                if (m_MapBillTab.Count > 0 && index <= m_MapBillTab.Keys.Max())
                {
                    if (m_MapBillTab.ContainsKey(index))
                    {
                        bSupported = true;
                    }
                }
                return bSupported;
            }
        }

        /// <summary>
        /// Returns the bill info by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override BillInfo GetBillInfo(int index)
        {
            lock (m_ComPort)
            {
                BillInfo bi;

                // An unknown index throws InvalidParameterBill instead of returning null, so
                // callers get either a table entry or an exception.
                if (!m_MapBillTab.ContainsKey(index))
                {
                    throw new ValidatorException(ValidatorStatusCode.InvalidParameterBill);
                }

                m_MapBillTab.TryGetValue(index, out bi);
                return bi;
            }
        }

        /// <summary>
        /// Returns the bill info by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            lock (m_ComPort)
            {
                // GetBillIndex returns MaxBillIndex when nothing matches; with the ten-entry table
                // that is 10, which is not a key, so the GetBillInfo call below throws
                // InvalidParameterBill for an unknown denomination.
                int index = GetBillIndex(ulDenom, validatorCurrency);
                BillInfo bi = GetBillInfo(index);

                return bi;
            }
        }

        /// <summary>
        /// Get the bill index by bill denomination. This index used by Validator API. If the index not found returns MaxBillIndex
        /// </summary>
        /// <param name="index">Bill denomination</param>
        /// <returns></returns>
        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // Starts at the not-found value, the table size, and keeps it if no entry matches.
            int index = this.MaxBillIndex;

            foreach (KeyValuePair<int, BillInfo> pair in m_MapBillTab)
            {
                if (pair.Value.UlDenomination == ulDenom)
                {
                    // ValidatorCurrency.Undefined matches any currency; e.g. GetBillIndex(50,
                    // Undefined) returns key 0x66, the entry built from GetCurrencyData(6) and
                    // GetCurrencyValue(6).
                    if (validatorCurrency == ValidatorCurrency.Undefined || pair.Value.ValidatorCurrency == validatorCurrency)
                    {
                        index = pair.Key;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the reject beacuse reason according the specific error code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public override String GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // Any code not listed, including a value cast from an unexpected data byte by the
            // polling thread, gives "Unknown error".
            switch (code)
            {
                case ValidatorRejectCode.InsertionError:
                    return "Insertion error (Crooked insertion)";
                case ValidatorRejectCode.MagneticPatternError:
                    return "Magnetic pattern error (Center)";
                case ValidatorRejectCode.RemainingBillInHead:
                    return "While idle, a sensor other than the entrance sensors detected something";
                case ValidatorRejectCode.DataAmplitudeError:
                    return "Data amplitude error";
                case ValidatorRejectCode.FeedError:
                    return "Feed Error";
                case ValidatorRejectCode.DenominationAssessingError:
                    return "Denomination assessing error";
                case ValidatorRejectCode.PhotoPatternError:
                    return "Photo pattern error (Marks, tears etc).";
                case ValidatorRejectCode.PhotoLevelError:
                    return "Photo level error (Sometimes caused by double notes or dirty bills)";
                case ValidatorRejectCode.InhibitError:
                    return "Bill was disabled by DIP switch or command (Inhibit, direction)";
                case ValidatorRejectCode.Reserved:
                    return "Reserved";
                case ValidatorRejectCode.OperationError:
                    return "Operation error";
                case ValidatorRejectCode.WrongTiming:
                    return "A bill was detected in the transport assembly at the wrong time";
                case ValidatorRejectCode.LengthError:
                    return "Length error";
                case ValidatorRejectCode.ColorPatternError:
                    return "Color pattern error";
                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Returns the failure description according the spefific failure code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            // Failure codes come from the poll data byte cast straight to ValidatorFailureCode, so
            // values not listed here give "Unknown error".
            switch (code)
            {
                case ValidatorFailureCode.StackMotorFailure:
                    return "Stack motor failure";
                case ValidatorFailureCode.TransportMotorSpeedFailure:
                    return "Transport (feed) Motor speed failure";
                case ValidatorFailureCode.TransportMotorFailure:
                    return "Transport (feed) motor failure";
                case ValidatorFailureCode.CashBoxNotReady:
                    return "Cashbox not ready";
                case ValidatorFailureCode.WrongValidatorHeadTypeInstalled:
                    return "Validator head is removed or wrong type is installed";
                case ValidatorFailureCode.BootRomFailure:
                    return "Boot ROM failure";
                case ValidatorFailureCode.ExternalRomFailure:
                    return "External ROM failure";
                case ValidatorFailureCode.RomFailure:
                    return " ROM Failure";
                case ValidatorFailureCode.ExternalRomWritingFailure:
                    return "External ROM writing failure";
                default:
                    return "Unknown error";
            }
        }
        #endregion Validator functions
        #endregion Base functions

        /// <summary>
        /// checger logger
        /// </summary>
        protected readonly ILogger Logger = Log.ForContext<JcmValidator>();

        /// <summary>
        /// Convert byte array to string.
        /// </summary>
        /// <param name="array">source byte array</param>
        /// <param name="offset">offsset</param>
        /// <param name="count">size</param>
        /// <param name="enc">source encoding</param>
        /// <returns></returns>
        public string ByteArrayToString(byte[] array, int offset, int count, Encoding enc)
        {
            // Decodes exactly count bytes from offset; ASCII decoding turns bytes above 0x7F into
            // '?', which the trim then removes where they sit at either end.
            char[] chars = enc.GetChars(array, offset, count);
            char[] trimChars = { '\0', ' ', '?' };
            // Trims only the ends; e.g. the bytes "AB 12" followed by two NULs give "AB 12",
            // keeping the inner space.
            return new string(chars).Trim(trimChars);
        }

        /// <summary>
        /// Returns the validator currency by country code
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            ValidatorCurrency curr = ValidatorCurrency.Undefined;
            string str = new string(countryCode);

            // Matching ignores case; e.g. "usa" gives Usd, and any other code, including one of a
            // different length, gives Undefined.
            switch (str.ToUpper())
            {
                case "UKR":
                    curr = ValidatorCurrency.Uah;
                    break;
                case "RUS":
                    curr = ValidatorCurrency.Rur;
                    break;
                case "USA":
                    curr = ValidatorCurrency.Usd;
                    break;
                case "EUR":
                    curr = ValidatorCurrency.Eur;
                    break;
                default:
                    break;
            }

            return curr;
        }

        #region Private functions
        /// <summary>
        /// Poll validator for status and bill info
        /// </summary>
        /// <param name="validatorState"></param>
        /// <param name="data"></param>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {
            // The lock is held across both exchanges, so no caller's command can slip in between
            // the status read and the Ack.
            lock (m_ComPort)
            {
                byte[] iRv;

                // The array starts with the reply's status byte, followed by any data bytes,
                // because ReadResponse drops sync, length and checksum.
                iRv = SendCommand(JcmCommand.GetStatus);

                JcmValidatorState FujitsuValidatorState = (JcmValidatorState)iRv[0];

                validatorState = ConvertState(FujitsuValidatorState);

                // A reply with only a status byte leaves data unchanged, so the caller's value
                // stands; the polling thread resets it to 0 before each call.
                if (iRv.Length != 1)
                {
                    data = iRv[1];
                }

                // VendValid is answered with Ack sent together with a GetStatus frame in one
                // write; the single reply then read gives the state that replaces the one just
                // converted, while data keeps the first reply's byte.
                if (FujitsuValidatorState == JcmValidatorState.VendValid)
                {
                    iRv = SendCommand(JcmCommand.Ack, JcmCommand.GetStatus);

                    JcmValidatorState FujitsuValidatorState2 = (JcmValidatorState)iRv[0];

                    validatorState = ConvertState(FujitsuValidatorState2);
                }
            }
        }

        /// <summary>
        /// Convert validator's internal state to API state
        /// </summary>
        /// <param name="iState"></param>
        private ValidatorState ConvertState(JcmValidatorState state)
        {
            // Starts as CommunicationError, so any status byte without a case below maps to
            // CommunicationError.
            ValidatorState validatorState = ValidatorState.CommunicationError;

            switch (state)
            {
                case JcmValidatorState.Enable:
                    validatorState = ValidatorState.Idling;
                    break;

                case JcmValidatorState.Accepting:
                    validatorState = ValidatorState.AcceptingBill;
                    break;

                case JcmValidatorState.Escrow:
                    validatorState = ValidatorState.Escrow;
                    break;

                case JcmValidatorState.Stacking:
                    validatorState = ValidatorState.StackingBill;
                    break;

                // VendValid and Stacking both give StackingBill, so the polling thread sees no
                // state change between them.
                case JcmValidatorState.VendValid:
                    validatorState = ValidatorState.StackingBill;
                    break;

                case JcmValidatorState.Stacked:
                    validatorState = ValidatorState.Stacked;
                    break;

                case JcmValidatorState.Rejecting:
                    validatorState = ValidatorState.RejectingBill;
                    break;

                case JcmValidatorState.Returning:
                    validatorState = ValidatorState.ReturningBill;
                    break;

                case JcmValidatorState.Holding:
                    validatorState = ValidatorState.HoldingBill;
                    break;

                case JcmValidatorState.Disabled:
                    validatorState = ValidatorState.Disabled;
                    break;

                case JcmValidatorState.Initializing:
                    validatorState = ValidatorState.Initializing;
                    break;

                case JcmValidatorState.Busy:
                    validatorState = ValidatorState.Busy;
                    break;

                // EndBusy reports Busy as well; while the state stays Busy, only a change in the
                // data byte raises a new Busy event.
                case JcmValidatorState.EndBusy:
                    validatorState = ValidatorState.Busy;
                    break;

                case JcmValidatorState.PowerUp:
                    validatorState = ValidatorState.PowerUp;
                    break;

                case JcmValidatorState.PowerUpWithBillInAcceptor:
                    validatorState = ValidatorState.PowerUpWithBillInAcceptor;
                    break;

                case JcmValidatorState.PowerUpWithBillInStacker:
                    validatorState = ValidatorState.PowerUpWithBillInStacker;
                    break;

                case JcmValidatorState.StackerFull:
                    validatorState = ValidatorState.StackerFull;
                    break;

                case JcmValidatorState.StackerOpen:
                    validatorState = ValidatorState.StackerOpen;
                    break;

                case JcmValidatorState.JamInAcceptor:
                    validatorState = ValidatorState.JamInAcceptor;
                    break;

                case JcmValidatorState.JamInStacker:
                    validatorState = ValidatorState.JamInStacker;
                    break;

                case JcmValidatorState.Pause:
                    validatorState = ValidatorState.Pause;
                    break;

                case JcmValidatorState.Cheated:
                    validatorState = ValidatorState.Cheated;
                    break;

                case JcmValidatorState.Failure:
                    validatorState = ValidatorState.Failure;
                    break;

                case JcmValidatorState.CommunicationError:
                    validatorState = ValidatorState.CommunicationError;
                    break;
                default:
                    break;
            }

            return validatorState;
        }

        /// <summary>
        /// Open the port with current options
        /// </summary>
        public void OpenSerialPort(string name)
        {
            lock (m_ComPort)
            {
                // The old connection is closed first so the port object can be reconfigured;
                // SerialPort does not allow PortName to change while open.
                ClosePort();
                // SerialPortFixer runs on the named port before any settings are applied or the
                // port is opened.
                SerialPortFixer.Execute(name);

                m_ComPort.PortName = name;
                m_ComPort.BaudRate = m_BaudRate;
                // Frames use 8 data bits, even parity and one stop bit; baud rate and timeouts
                // come from the stored property values.
                m_ComPort.Parity = Parity.Even;
                m_ComPort.DataBits = 8;
                m_ComPort.StopBits = StopBits.One;
                m_ComPort.ReadTimeout = m_ReadTimeout;
                m_ComPort.WriteTimeout = m_WriteTimeout;

                // Open the port
                m_ComPort.Open();
            }
        }

        /// <summary>
        /// Poll validator first 10 iterations to detect port
        /// </summary>
        bool PollOnStart()
        {
            // Tries up to ten polls with no pause between them; a port that never answers costs
            // roughly one read timeout per attempt.
            ValidatorState state = 0;
            byte data = 0;

            int i = 0;

            while (i < 10)
            {
                try
                {
                    Poll(ref state, ref data);

                    // Only Disabled, PowerUp or Initializing end the loop early with true; any
                    // other state, Idling or Escrow for example, uses up an attempt.
                    if (state == ValidatorState.Disabled || state == ValidatorState.PowerUp || state == ValidatorState.Initializing)
                    {
                        return true;
                    }
                    else
                    {
                        i++;
                    }
                }
                catch
                {
                    // Exceptions are swallowed here; a port that never answers is caught by the
                    // Identify call that follows in Detect.
                    i++;
                }
            }

            return false;
        }

        /// <summary>
        /// Detect validator serial port
        /// </summary>
        public override void Detect()
        {
            lock (m_ComPort)
            {
                // Starts from a closed port so the IsOpen check at the end reflects only this
                // detection run.
                ClosePort();

                // "-1" or an empty name means scan every available port; any other value is tried
                // as the only port.
                if (m_PortName.Equals("-1") || String.IsNullOrEmpty(m_PortName))
                {
                    var names = SerialPortManager.AvaliablePorts;

                    foreach (var name in names)
                    {
                        // Ports that SerialPortManager will not reserve for this driver are
                        // skipped.
                        if (SerialPortManager.ReservePort(name))
                        {
                            try
                            {
                                OpenSerialPort(name);

                                PollOnStart();

                                // Identify must get valid replies: a timeout, bad sync or bad
                                // checksum throws, which sends this port to the catch and the loop
                                // on to the next name.
                                this.Identify();

                                // Reset is sent only after the device has identified, so a silent
                                // port never receives it.
                                Reset();

                                // Stored so the next Detect goes straight to this port instead of
                                // scanning.
                                m_PortName = name; // Save the correct port name for future use
                                break;
                            }
                            catch
                            {
                                // A failed port is closed and its reservation released so other
                                // drivers can claim it.
                                ClosePort();
                                SerialPortManager.ReleasePort(name);
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // The named port is used even though the result of the reservation is not
                        // checked; failures below release it again.
                        SerialPortManager.ReservePort(m_PortName);

                        OpenSerialPort(m_PortName);

                        PollOnStart();

                        this.Identify();

                        Reset();
                    }
                    catch
                    {
                        ClosePort();
                        SerialPortManager.ReleasePort(m_PortName);
                    }
                }

                // Generate the exception
                if (!m_ComPort.IsOpen)
                {
                    // Reached with the port closed when no candidate finished the sequence; the
                    // exception stops Open before it fills the table or starts the thread.
                    throw new ValidatorException(ValidatorStatusCode.ValidatorNotDetected);
                }
            }
        }

        /// <summary>
        /// Quero identification
        /// </summary>
        public override bool Identify()
        {
            lock (m_ComPort)
            {
                // m_PartNum holds the whole stripped reply, status byte first, which PartNumber
                // later turns into text.
                m_PartNum = SendCommand(JcmCommand.VersionRequest);
                // The OptionalFunction reply is read and dropped; only a failure to get a valid
                // reply matters, because then Identify throws.
                SendCommand(JcmCommand.OptionalFunction, new byte[] { 0x03, 0 });
            }

            // Returns true whenever both exchanges finish; failures surface as exceptions, never
            // as false.
            return true;
        }

        /// <summary>
        /// Copy bill info from validator
        /// </summary>
        public override void InitializeBillTable()
        {
            // Clearing first lets the table be rebuilt without Dictionary.Add throwing on keys
            // that already exist.
            m_MapBillTab.Clear();
            // Builds positions 1 to 10; e.g. position 4 gives key 0x64 with denomination 10, and
            // every entry is enabled and in Uah.
            for (byte curr = 1; curr <= 10; curr++)
            {
                m_MapBillTab.Add(GetCurrencyData(curr), new BillInfo()
                {
                    BEnabled = true,
                    ValidatorCurrency = ValidatorCurrency.Uah,
                    UlDenomination = (ulong)GetCurrencyValue(curr)
                });
            }
        }

        /// <summary>
        /// Gets the Currency by currency index.
        /// </summary>
        /// <param name="curr">The curr.</param>
        /// <returns></returns>
        static int GetCurrencyData(int curr)
        {
            // Maps positions 1 to 10 to keys 0x61 to 0x6A, the values the polling thread looks up
            // from an escrow data byte; any other position gives 0.
            switch (curr)
            {
                case 1: return 0x61;
                case 2: return 0x62;
                case 3: return 0x63;
                case 4: return 0x64;
                case 5: return 0x65;
                case 6: return 0x66;
                case 7: return 0x67;
                case 8: return 0x68;
                case 9: return 0x69;
                case 10: return 0x6A;
                default: return 0;
            }
        }

        /// <summary>
        /// Gets the currency value.
        /// </summary>
        /// <param name="curr">The curr.</param>
        /// <returns></returns>
        static int GetCurrencyValue(int curr)
        {
            // Denominations for positions 1 to 10, in the same order as GetCurrencyData; any other
            // position gives 0.
            switch (curr)
            {
                case 1: return 1;
                case 2: return 2;
                case 3: return 5;
                case 4: return 10;
                case 5: return 20;
                case 6: return 50;
                case 7: return 100;
                case 8: return 200;
                case 9: return 500;
                case 10: return 1000;
                default: return 0;
            }
        }

        /// <summary>
        /// Update bill info in the validator
        /// </summary>
        public override void UpdateBillTable()
        {

        }
        #endregion

        /// <summary>
        /// calc and send command
        /// </summary>
        byte[] SendCommand(JcmCommand firstCommand, JcmCommand secondCommand)
        {
            lock (m_ComPort)
            {
                int firstCmdMsgLen, secondCmdMsgLen;

                // Each CreateCommand call returns a fresh 255-byte buffer, and its out value tells
                // how much of it is the frame.
                byte[] send1 = CreateCommand(firstCommand, null, out firstCmdMsgLen);
                byte[] send2 = CreateCommand(secondCommand, null, out secondCmdMsgLen);

                // Only the frame bytes are joined; e.g. Ack plus GetStatus, both without data,
                // make 5 + 5 = 10 bytes in a single write, answered by a single ReadResponse.
                byte[] data = new byte[firstCmdMsgLen + secondCmdMsgLen];

                Array.Copy(send1, 0, data, 0, firstCmdMsgLen);
                Array.Copy(send2, 0, data, firstCmdMsgLen, secondCmdMsgLen);

                // Send a command
                WriteToSerialPort(data, 0, data.Length);

                // Read validator response
                return ReadResponse();
            }
        }

        /// <summary>
        /// calc and send command
        /// </summary>
        byte[] SendCommand(JcmCommand ccComand, byte[] data = null)
        {
            lock (m_ComPort)
            {
                int msgLen;
                // Only msgLen bytes of the 255-byte buffer are written, so the unused tail never
                // goes on the wire; the reply is read under the same lock so no other exchange can
                // take it.
                byte[] buff = CreateCommand(ccComand, data, out msgLen);

                // Send a command
                WriteToSerialPort(buff, 0, msgLen);

                // Read validator response
                return ReadResponse();
            }
        }

        /// <summary>
        /// Create Command request by command code
        /// </summary>
        /// <param name="ccComand"></param>
        /// <param name="data"></param>
        /// <param name="msgLen"></param>
        /// <returns></returns>
        byte[] CreateCommand(JcmCommand ccComand, byte[] data, out int msgLen)
        {
            // A frame is a 3-byte header (sync, length, command), then the data, then a 2-byte
            // checksum; e.g. Inhibit with one data byte gives 1 + 3 + 2 = 6, and Reset with none
            // gives 5.
            int dataLen = 0;
            byte[] buff = new byte[255];

            if (data != null)
            {
                dataLen = data.Length;
            }

            // Calculate message size include data, checksum, source, destination, command
            msgLen = dataLen + Marshal.SizeOf(typeof(Cmdhdr)) + 2;

            // Checks run in this order: open port, declared command, frame length; the first that
            // fails throws before anything is written.
            if (!m_ComPort.IsOpen)
            {
                throw new ValidatorException(ValidatorStatusCode.PortNotOpen);
            }

            if (!Enum.IsDefined(typeof(JcmCommand), ccComand))
            {
                throw new ValidatorException(ValidatorStatusCode.InvalidParameterCommand);
            }

            // The length must fit the one-byte length field, so more than 250 data bytes give a
            // length above 255 and are refused.
            if (msgLen > 255)
            {
                throw new ValidatorException(ValidatorStatusCode.InvalidParameterCommand);
            }

            // The length byte counts the whole frame, sync and checksum included, matching how
            // ReadResponse reads replies.
            Cmdhdr cmd = new Cmdhdr() { sync = 0xfc, len = Convert.ToByte(msgLen), cmd = Convert.ToByte(ccComand) };
            // The packed three-byte header goes to the start of the buffer, and the data is copied
            // right after it.
            RawSerializeEx(cmd, buff, 0);

            if (data != null)
            {
                data.CopyTo(buff, Marshal.SizeOf(typeof(Cmdhdr)));
            }

            // The checksum covers header and data and starts from 0; e.g. a lone byte 0xFC gives
            // 0x3DE3, as traced in CalcCrc.
            int crc = CalcCrc(buff, Marshal.SizeOf(typeof(Cmdhdr)) + dataLen, 0);

            // The value is written in the machine's byte order directly after the data; on a
            // little-endian host its first two bytes are the low and high byte that fill the
            // checksum slot, and bytes past msgLen are not sent.
            RawSerializeEx(crc, buff, Marshal.SizeOf(typeof(Cmdhdr)) + dataLen);

            return buff;
        }

        /// <summary>
        /// Read data from Serial port
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        int ReadFromSerialPort(byte[] buffer, int offset, int count)
        {
            lock (m_ComPort)
            {
                int bytesRead = 0;

                try
                {
                    // SerialPort.Read may return fewer bytes than asked for, so this loops until
                    // count bytes have arrived; each call waits at most ReadTimeout, and expiry
                    // throws.
                    while (bytesRead != count)
                    {
                        bytesRead += m_ComPort.Read(buffer, offset + bytesRead, count - bytesRead);
                    }
                }
                catch (Exception ex)
                {
                    // Any read failure, timeout included, is logged and rethrown as PortNotOpen,
                    // so callers cannot tell a timeout from a closed port.
                    Logger.Error(ex, "Ошибка считываная с COM порта:{0}", ex.Message);
                    throw new ValidatorException(ValidatorStatusCode.PortNotOpen);
                }

                // Whenever it returns normally the value equals count.
                return bytesRead;
            }
        }

        /// <summary>
        /// Write data to serial port
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void WriteToSerialPort(byte[] buffer, int offset, int count)
        {
            lock (m_ComPort)
            {
                try
                {
                    // Any write failure, including a write timeout, becomes ProblemWriting; the
                    // original exception is not kept.
                    m_ComPort.Write(buffer, offset, count);
                }
                catch
                {
                    throw new ValidatorException(ValidatorStatusCode.ProblemWriting);
                }
            }
        }

        /// <summary>
        /// Read validator response
        /// </summary>
        /// <returns></returns>
        byte[] ReadResponse()
        {
            lock (m_ComPort)
            {
                // Replies go into a 255-byte buffer, the largest frame the one-byte length field
                // allows.
                byte[] buff = new byte[255];

                if (!m_ComPort.IsOpen)
                {
                    throw new ValidatorException(ValidatorStatusCode.PortNotOpen);
                }

                // Read header
                int size = Marshal.SizeOf(typeof(Rsphdr));

                // Sync, length and response code are read first so the length is known before the
                // rest is read.
                ReadFromSerialPort(buff, 0, size);
                Rsphdr rsp = (Rsphdr)RawDeserializeEx(buff, 0, typeof(Rsphdr));

                // A first byte other than 0xFC means the stream is out of step; the rest of the
                // frame is left unread and the call throws MessageCorrupt.
                if (rsp.sync != 0xfc)
                {
                    throw new ValidatorException(ValidatorStatusCode.MessageCorrupt);
                }

                // Read data
                size = rsp.len - Marshal.SizeOf(typeof(Rsphdr));
                // Reads the rest of the frame after the header, data plus the two checksum bytes;
                // e.g. length 7 leaves 7 - 3 = 4 bytes, two data bytes and the checksum.
                ReadFromSerialPort(buff, Marshal.SizeOf(typeof(Rsphdr)), size);

                // The checksum sits in the frame's last two bytes.
                int crc_offset = rsp.len - 2;

                // The received checksum is read in machine byte order, the same order
                // CreateCommand writes its checksum in.
                ushort crc1 = (ushort)Marshal.ReadInt16(buff, crc_offset);
                // The recomputed value covers sync, length, response code and data, everything
                // before the checksum.
                int crc2 = CalcCrc(buff, crc_offset);          /* Valididate CRC */

                if (crc1 != crc2)
                {
                    throw new ValidatorException(ValidatorStatusCode.InvalidChecksum);
                }

                // Skipping sync and length and taking length - 4 bytes keeps the response code and
                // data without the checksum; e.g. length 7 returns 3 bytes, response code first.
                return buff.Skip(2).Take(rsp.len - 4).ToArray();
            }
        }

        /// <summary>
        /// Calculates the crc.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="n">The n.</param>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        int CalcCrc(byte[] data, int n, int start = 0)
        {
            int i;
            // The third argument is the starting checksum value, not an offset; bytes are always
            // read from index 0 up to n - 1.
            int crcval = start;

            for (i = 0; i < n; i++)
            {
                int pos;
                int data_val = data[i] & 0xff;

                // Each byte is folded in as two 4-bit halves, low half first, by shifting right 4
                // and XOR-ing a multiple of 0x1081; e.g. byte 0xFC from 0: the low half gives 12 *
                // 0x1081 = 0xC60C, the high half gives 0x0C60 ^ 3 * 0x1081 = 0x3DE3.
                pos = (crcval ^ data_val) & 0xf;
                crcval = (crcval >> 4) ^ (pos * 0x1081);
                pos = (crcval ^ (data_val >> 4)) & 0xf;
                crcval = (crcval >> 4) ^ (pos * 0x1081);
            }

            // Starting from 0 the result stays below 0x10000, since each step XORs a value under
            // 0x1000 with one of at most 15 * 0x1081 = 0xF78F.
            return crcval;
        }

        /// <summary>
        /// Converts data to object.
        /// </summary>
        /// <param name="rawDatas">The raw datas.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="anyType">Type of the any.</param>
        /// <returns></returns>
        static object RawDeserializeEx(byte[] rawDatas, int offset, Type anyType)
        {
            // With Rsphdr the size is 3 bytes, read from the start of the reply buffer in
            // ReadResponse.
            int rawsize = Marshal.SizeOf(anyType);

            if (rawsize > rawDatas.Length)
            {
                return null;
            }

            // The array is pinned so its address stays fixed while the structure is copied out,
            // and the handle is freed right after.
            GCHandle handle = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);
            object retobj = Marshal.PtrToStructure(buffer, anyType);
            handle.Free();

            return retobj;
        }

        /// <summary>
        /// Converts object to byte array
        /// </summary>
        /// <param name="anything"></param>
        /// <param name="rawDatas"></param>
        /// <param name="offset"></param>
        static void RawSerializeEx(object anything, byte[] rawDatas, int offset)
        {
            // Returns without writing and without an error when the value would run past the end
            // of the array.
            int rawSize = Marshal.SizeOf(anything);

            if (rawSize + offset > rawDatas.Length)
                return;

            // Pinning keeps the array in place while the value is copied into it at the given
            // offset.
            GCHandle handle = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);
            Marshal.StructureToPtr(anything, buffer, false);
            handle.Free();
        }

        /// <summary>
        /// Validator poll thread
        /// </summary>
        void PollThreadProc()
        {
            // Remembers the note last seen in escrow, so the Stacked state, or a restore after a
            // failure while stacking, can report its value.
            BillInfo escrowBill = null;
            // Old state and data are compared with each poll so events fire only on change; failed
            // polls do not update them, so they keep the last good reading.
            ValidatorState validatorOldState = 0;
            byte oldData = 0;
            // Records that an error event has already been raised, so a run of failed polls raises
            // only one.
            bool bCommunicationError = false;

            while (true)
            {
                // Waits up to 100 ms between polls and leaves the loop once m_ExitEvent is set.
                if (m_ExitEvent.WaitOne(100, false))
                    return;

                ValidatorState validatorState = 0;
                byte data = 0;

                try
                {
                    Poll(ref validatorState, ref data);
                    // A good poll re-arms error reporting for the next failure.
                    bCommunicationError = false;
                }
                catch
                {
                    // Возобновление состояния купюроприемника
                    Logger.Debug("Возобновление состояния купюроприемника validatorOldState = {0}", validatorOldState);
                    // Restore retries Reset and Identify up to 11 times, 3 s apart, so this branch
                    // can hold up polling for more than 30 s.
                    if (this.Restore())
                    {
                        // Only these last states lead to acceptance being switched back on; after
                        // a failure in any other state the device is left as Restore reset it.
                        if (validatorOldState == ValidatorState.Idling ||
                            validatorOldState == ValidatorState.AcceptingBill ||
                            validatorOldState == ValidatorState.StackingBill ||
                            validatorOldState == ValidatorState.Stacked)
                        {
                            // Стали возвращать купюру, но не успели, смотрим какая купюра была и стекаем,
                            // так как колличество на валидаторе уже уменьшилось
                            if (validatorOldState == ValidatorState.StackingBill && escrowBill != null)
                            {
                                // A failure while stacking counts the escrow note as stacked and
                                // raises BillStacked directly on this thread, even when
                                // CallEventsAsync is true.
                                Logger.Debug("Укладываем купюру номиналом {0}. Валюта: {1}", escrowBill.UlDenomination, escrowBill.ValidatorCurrency);

                                BillStackedEventArgs be = new BillStackedEventArgs(escrowBill.UlDenomination, escrowBill.ValidatorCurrency, default(Galdelin.Kiosk.Data.Enums.BillType), false);
                                // escrowBill is cleared before the event so a later Stacked state
                                // does not report the same note again.
                                escrowBill = null;
                                OnBillStacked(be);
                            }

                            // Возобновляем принятие купюрки
                            Enable(true);
                            Logger.Debug("Возобновляем принятие купюр");
                            // Clearing the flag here makes the check below raise a fresh error
                            // event for this failure even after a successful restore.
                            bCommunicationError = false;
                        }
                    }

                    // Поймали ошибку, сообщаем об ошибке
                    if (!bCommunicationError)
                    {
                        bCommunicationError = true;

                        // Report the validator error
                        ValidatorErrorEventArgs ve = new ValidatorErrorEventArgs();
                        // Same dispatch as every event below: posted through m_AsyncOperation when
                        // CallEventsAsync is true, otherwise called on this thread.
                        if (m_CallEventsAsync)
                        {
                            m_AsyncOperation.Post(m_OnValidatorErrorCallback, ve);
                        }
                        else
                        {
                            OnValidatorError(ve);
                        }
                    }

                    // Skips the change check, so the old state and data keep the last successful
                    // values for the next comparison.
                    continue;
                }

                // Trigger event only if the validator state or bill info changed
                if (validatorState != validatorOldState || data != oldData)
                {
                    validatorOldState = validatorState;
                    oldData = data;
                    // CurrentState changes only here, after a change has been seen.
                    _mValidatorCurState = validatorState;

                    // A polled CommunicationError, which ConvertState also gives for unlisted
                    // status bytes, updates CurrentState but has no case here, so no event is
                    // raised for it.
                    switch (validatorState)
                    {
                        case ValidatorState.PowerUp:
                            // The first flag is set for a note in the acceptor and the second for
                            // a note in the stacker at power-up; both are false for a plain
                            // power-up.
                            PowerUpEventArgs pe = new PowerUpEventArgs(false, false);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnPowerUpCallback, pe);
                            }
                            else
                            {
                                OnPowerUp(pe);
                            }
                            break;

                        case ValidatorState.PowerUpWithBillInAcceptor:
                            PowerUpEventArgs pe1 = new PowerUpEventArgs(true, false);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnPowerUpCallback, pe1);
                            }
                            else
                            {
                                OnPowerUp(pe1);
                            }
                            break;

                        case ValidatorState.PowerUpWithBillInStacker:
                            PowerUpEventArgs pe2 = new PowerUpEventArgs(false, true);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnPowerUpCallback, pe2);
                            }
                            else
                            {
                                OnPowerUp(pe2);
                            }
                            break;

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

                        case ValidatorState.StackingBill:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnStackingBillCallback, null);
                            }
                            else
                            {
                                OnStackingBill();
                            }
                            break;

                        case ValidatorState.ReturningBill:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnReturningBillCallback, null);
                            }
                            else
                            {
                                OnReturningBill();
                            }
                            break;

                        case ValidatorState.Disabled:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnDisabledCallback, null);
                            }
                            else
                            {
                                OnDisabled();
                            }
                            break;

                        case ValidatorState.HoldingBill:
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
                            // The data byte is scaled by 100 before reporting; e.g. data 3 gives
                            // 300, and since data is a byte the largest value is 25500.
                            BusyEventArgs be = new BusyEventArgs((ulong)(data * 100));
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnBusyCallback, be);
                            }
                            else
                            {
                                OnBusy(be);
                            }
                            break;

                        case ValidatorState.RejectingBill:
                            // The data byte is cast straight to a reject code, which
                            // GetRejectCodeDescr can turn into text.
                            RejectingBillEventArgs re = new RejectingBillEventArgs((ValidatorRejectCode)data);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnRejectingBillCallback, re);
                            }
                            else
                            {
                                OnRejectingBill(re);
                            }
                            break;

                        case ValidatorState.StackerFull:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                            }
                            else
                            {
                                OnCassetteFull();
                            }
                            break;

                        case ValidatorState.StackerOpen:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
                            }
                            else
                            {
                                OnCassetteRemoved();
                            }
                            break;

                        case ValidatorState.JamInAcceptor:
                            // The first flag marks a jam in the acceptor, the second a jam in the
                            // stacker.
                            BillJammedEventArgs bj = new BillJammedEventArgs(true, false);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnBillJammedCallback, bj);
                            }
                            else
                            {
                                OnBillJammed(bj);
                            }
                            break;

                        case ValidatorState.JamInStacker:
                            BillJammedEventArgs bj1 = new BillJammedEventArgs(false, true);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnBillJammedCallback, bj1);
                            }
                            else
                            {
                                OnBillJammed(bj1);
                            }
                            break;

                        case ValidatorState.Cheated:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnCheatedCallback, null);
                            }
                            else
                            {
                                OnCheated();
                            }
                            break;

                        case ValidatorState.Pause:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnPauseCallback, null);
                            }
                            else
                            {
                                OnPause();
                            }
                            break;

                        case ValidatorState.Failure:
                            // The data byte is cast straight to a failure code, which
                            // GetFailureCodeDescr can turn into text.
                            FailureEventArgs fe = new FailureEventArgs((ValidatorFailureCode)data);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnFailureCallback, fe);
                            }
                            else
                            {
                                OnFailure(fe);
                            }
                            break;

                        case ValidatorState.Escrow:
                            // The data byte is the bill table key; e.g. 0x67 gives the entry for
                            // 100 in Uah, which is kept in escrowBill for the later Stacked state
                            // or a restore.
                            if (!m_MapBillTab.ContainsKey(data))
                            {
                                escrowBill = null;
                                Logger.Warning("Unknown bill code in escrow: {0}", data);
                                break;
                            }
                            escrowBill = GetBillInfo(data);
                            EscrowBillEventArgs ee = new EscrowBillEventArgs(escrowBill.UlDenomination, escrowBill.ValidatorCurrency);
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnEscrowBillCallback, ee);
                            }
                            else
                            {
                                OnEscrowBill(ee);
                            }
                            break;

                        case ValidatorState.Stacked:
                            // Stacked without a remembered escrow note raises no event; with one,
                            // the note is cleared so it is reported once.
                            if (escrowBill != null)
                            {
                                BillStackedEventArgs be1 = new BillStackedEventArgs(escrowBill.UlDenomination, escrowBill.ValidatorCurrency, default(Galdelin.Kiosk.Data.Enums.BillType), false);
                                escrowBill = null;

                                if (m_CallEventsAsync)
                                {
                                    m_AsyncOperation.Post(m_OnBillStackedCallback, be1);
                                }
                                else
                                {
                                    OnBillStacked(be1);
                                }
                            }
                            break;

                        case ValidatorState.BillReturned:
                            if (m_CallEventsAsync)
                            {
                                m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
                            }
                            else
                            {
                                OnBillReturned();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Попытка восстановить валидатор после ошибки (старт валидатора)
        /// </summary>
        /// <returns></returns>
        private bool Restore()
        {
            bool bSucceed = false;
            int attempcount = 0;
            // Each attempt runs Reset, then Identify; the first attempt where both get valid
            // replies ends the loop with true.
            do
            {
                try
                {
                    attempcount++;
                    Reset();
                    Identify();
                    bSucceed = true;
                    break;
                }
                catch
                {
                    // Gives up after the 11th failure; attempts 1 to 10 are each followed by a 3 s
                    // sleep, so a dead device holds the polling thread for at least 30 s.
                    if (attempcount > 10)
                    {
                        bSucceed = false;
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                    continue;
                }
            } while (true);

            return bSucceed;
        }
    }
}
