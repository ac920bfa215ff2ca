/*
 * Drives a banknote validator over a serial link where every exchange is one framed request and
 * one framed reply. Each frame has a header, optional data and a CRC-16: a command frame is built
 * and written, then the reply's header gives its length and its CRC is checked. Open finds and
 * identifies the device through Detect and Identify, loads the note table and its enable and
 * security masks into m_MapBillTab, and then starts a thread that polls at least 200 ms apart.
 * That thread turns each change of state or data byte into an event. All port access locks
 * m_ComPort, so calls from other threads interleave with the poll thread only as whole exchanges.
 * The shared m_RspBuf is always read right after the same method's ReadResponse, inside that lock.
 */
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.DI;
using Garvifen.Terminal.Devices.Validators.CashValidator;
using Serilog;
using Utilities;
using ILogger = Serilog.ILogger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Galdelin.Kiosk.Modules.SettingsConfig;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    using Validators = global::Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Slots are keyed 0 to 23 in m_MapBillTab. Each BillInfo there holds the enable, escrow and
    /// security flags this driver last sent or read back from the device.
    /// </summary>
    public partial class CashCodeValidator : BaseValidator
    {
        private static readonly ILogger Logger = Log.ForContext<CashCodeValidator>();
        /// <summary>
        /// Minimum time from the start of one poll to the start of the next; GetPollingDelay waits
        /// only for what is left of it.
        /// </summary>
        private const int MinimalPollDelay = 200; // mSec
        
        // Сobfiguration settings 
        SettingsConfig.Settings settings = DependencyManager.Resolve<SettingsConfig.SettingsManager>().Settings;
        
        /// <summary>
        /// Set by the first DropCassetteFull state seen. Only while it is set does
        /// CheckCassFullNeedReset collect Full and Disabled states into lastStates.
        /// </summary>
        private bool _hasCassFull { get; set; }
        /// <summary>
        /// Recent Full and Disabled states. The list is cleared on Initializing, when it holds nine
        /// entries, or after a reset has been issued.
        /// </summary>
        private List<ValidatorState> lastStates { get; } = [];


        #region Properties
        /// <summary>
        /// Puts a fixed device label in front of the 15 part-number bytes filled by Identify. The
        /// bytes are decoded as ASCII with NUL and space characters trimmed from both ends.
        /// </summary>
        public override string PartNumber // unique number for each different validator model
        { get { return $"CashCode {ByteArrayToString(m_PartNum, 0, m_PartNum.Length, Encoding.ASCII)}"; } }
        /// <summary>
        /// Decodes the twelve serial-number bytes copied by Identify, trimmed the same way as
        /// PartNumber.
        /// </summary>
        public override string SerialNumber   // unique number for each validator
        { get { return ByteArrayToString(m_SerialNum, 0, m_SerialNum.Length, Encoding.ASCII); } }
        /// <summary>
        /// Returns the seven-byte array that Identify fills, as the field itself.
        /// </summary>
        public override byte[] AssetNumber
        { get { return m_AssetNum; } }
        /// <summary>
        /// Written only by the poll thread, and only when the state or its data byte changes.
        /// </summary>
        public override ValidatorState CurrentState
        { get { return _mValidatorCurState; } }
        /// <summary>
        /// Slots run 0 to 23, matching the 24 table records and the three-byte masks. Every index
        /// check here rejects values at or above MaxBillIndex + 1.
        /// </summary>
        public override int MaxBillIndex
        { get { return 23; } }
        public override bool IsOpen
        { get { return m_ComPort.IsOpen; } }
        public override Validators ValidatorType
        { get { return Validators.CashCode; } }
        /// <summary>
        /// While open, this reports the port actually in use, which after a scan is where the
        /// device answered. A new name takes effect only at the next Detect.
        /// </summary>
        public override String PortName
        { get { return m_ComPort.IsOpen ? m_ComPort.PortName : m_PortName; } set { m_PortName = value; } }
        /// <summary>
        /// DefaultValue is metadata only and sets nothing. The stored value always changes; an open
        /// port gets it at once, and a closed one gets it in OpenSerialPort.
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
                if (m_ComPort.IsOpen)
                {
                    m_BaudRate = value;
                    m_ComPort.BaudRate = value;
                }
                else
                    m_BaudRate = value;
            }
        }

        /// <summary>
        /// Milliseconds. A read that runs past it surfaces as CantReadPort from ReadFromSerialPort.
        /// It is applied the same way as BaudRate.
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
                if (m_ComPort.IsOpen)
                {
                    m_ReadTimeout = value;
                    m_ComPort.ReadTimeout = value;
                }
                else
                    m_ReadTimeout = value;
            }
        }

        /// <summary>
        /// Milliseconds. A write timeout surfaces as CantWritePort. It is applied the same way as
        /// BaudRate.
        /// </summary>
        [DefaultValue(1000)]
        public int WriteTimeout
        {
            get
            {
                return m_WriteTimeout;
            }
            set
            {
                if (m_ComPort.IsOpen)
                {
                    m_WriteTimeout = value;
                    m_ComPort.WriteTimeout = value;
                }
                else
                    m_WriteTimeout = value;
            }
        }

        /// <summary>
        /// When true, events are queued through m_AsyncOperation. When false, handlers run directly
        /// on the poll thread, so a slow handler delays the next poll.
        /// </summary>
        [DefaultValue(true)]
        public bool CallEventsAsync
        {
            get
            {
                return m_CallEventsAsync;
            }
            set
            {
                m_CallEventsAsync = value;
            }
        }
        #endregion

        #region Interface implementation - Validator specific
        /// <summary>
        /// Does nothing while the port is open, so a second call starts no second poll thread.
        /// </summary>
        public override void Open()
        {
            if (!IsOpen)
            {
                // Throws CantOpenPort when no port yields a device, and in that case no thread is
                // started.
                Detect();
                // On a blocked device, table failures are logged and the poll thread still starts
                // so status keeps being read. On a normal device the port is closed and released
                // and any failure propagates out of Open, so a later Open detects the device again.
                if (IsBlocked)
                {
                    Logger.Warning($"Пристрій заблоковано BlockedState:{BlockedState}. Запускаємо лише опитування статусу.");
                    try
                    {
                        InitializeBillTable();
                        UpdateBillTable();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Таблицю купюр не отримано на заблокованому пристрої: {ex.Message}. Повторимо після Initialize.");
                    }
                }
                else
                {
                    // The table must be loaded before the masks, because UpdateBillTable only sets
                    // flags on slots that are already in m_MapBillTab.
                    try
                    {
                        InitializeBillTable();
                        UpdateBillTable();
                    }
                    catch
                    {
                        Close();
                        throw;
                    }
                }
                // The apartment state can only be set on Windows and before Start.
                m_PollThread = new Thread(PollThreadProc) { Name = "CashCode" };
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    m_PollThread.SetApartmentState(ApartmentState.STA);
                m_PollThread.Start();
            }
        }

        /// <summary>
        /// Sends one security command per known slot. Each command resends the full mask built from
        /// flags updated by the previous call, so the last one covers every slot set to mode.
        /// </summary>
        private void SetSecurity(bool mode)
        {
            foreach (var item in m_MapBillTab)
            {
                SetBillSecurity(item.Key, mode);
            }
        }

        /// <summary>
        /// Skipped while blocked. After an acknowledged reset, every slot's local enable, escrow
        /// and security flags are cleared and stay so until the next UpdateBillTable.
        /// </summary>
        public override void Reset()
        {
            if (IsBlocked)
            {
                Logger.Warning($"Пристрій заблоковано BlockedState:{BlockedState}. Пропускаємо Reset.");
                return;
            }
            
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_RESET, null);
                ReadResponse();

                // The acknowledgement check used by most commands: the reply length minus five
                // must be 1 and the byte right after the header must be zero. Any other reply
                // throws InvalidResponseData.
                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size != 1 || m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                {
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                foreach (var item in m_MapBillTab)
                {
                    item.Value.BEnabled = false;
                    item.Value.BEscrow = false;
                    item.Value.BHighSecurity = false;
                }
            }
        }

        /// <summary>
        /// Sends six zero bytes, which clears both the enable mask and the escrow mask. Security
        /// flags are left as they are.
        /// </summary>
        public override void Disable()
        {
            lock (m_ComPort)
            {
                Byte[] data = new Byte[6];
                SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size != 1 || m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                {
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                foreach (var item in m_MapBillTab)
                {
                    item.Value.BEnabled = false;
                    item.Value.BEscrow = false;
                }
            }
        }
        public override void Enable(bool bEscrow)
        {
            lock (m_ComPort)
            {
                // The first three bytes set all 24 enable bits, in the same byte layout as
                // EnableBill. The last three bytes are the escrow mask, and they are all set only
                // when bEscrow is true.
                Byte[] data = new Byte[6] { 0xff, 0xff, 0xff, 0x00, 0x00, 0x00 };
                if (bEscrow)
                {
                    data[3] = 0xff;
                    data[4] = 0xff;
                    data[5] = 0xff;
                }
                SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size != 1 || m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                // Local flags change only after the device has acknowledged the command.
                foreach (var item in m_MapBillTab)
                {
                    item.Value.BEnabled = true;
                    item.Value.BEscrow = bEscrow;
                }
            }
        }

        /// <summary>
        /// Only a one-byte zero reply counts as success. Any other reply throws, and no ACK or NAK
        /// is sent.
        /// </summary>
        public override void StackBill()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_STACK, null);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                else
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
            }
        }

        /// <summary>
        /// Returns without error while blocked. Otherwise it follows the same acknowledgement rule
        /// as StackBill.
        /// </summary>
        public override void ReturnBill()
        {
            if (IsBlocked)
            {
                Logger.Warning($"Пристрій заблоковано BlockedState:{BlockedState}. Пропускаємо ReturnBill.");
                return;
            }
            
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_RETURN, null);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                else
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
            }
        }
        /// <summary>
        /// Same acknowledgement rule as StackBill: only a one-byte zero reply passes.
        /// </summary>
        public override void HoldBill()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_HOLD, null);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    int offset = Marshal.SizeOf(typeof(CC_RSPHDR));
                    if (m_RspBuf[offset] != 0)
                    {
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                    }
                }
                else
                {
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
            }
        }
        /// <summary>
        /// Negative indices and indices above 23 return false.
        /// </summary>
        public override Boolean IsBillSupported(int index)
        {
            lock (m_ComPort)
            {
                Boolean retVal = false;
                if (index < MaxBillIndex + 1 && m_MapBillTab.ContainsKey(index))
                    retVal = true;
                return retVal;
            }
        }

        /// <summary>
        /// Example: a stored denomination of 200000 becomes 200 with BFake set, while 500 is
        /// returned unchanged. The returned BillInfo is the same object held in m_MapBillTab.
        /// </summary>
        public override BillInfo GetBillInfo(int index)
        {
            lock (m_ComPort)
            {
                if (index >= MaxBillIndex + 1)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                if (!m_MapBillTab.ContainsKey(index))
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                m_MapBillTab.TryGetValue(index, out BillInfo billInfo);
                
                // division by 1000 is implemented so that we can categorize banknotes into genuine and quasi-counterfeit
                if (billInfo is not null)
                {
                    if (billInfo.UlDenomination > 1000)
                    {
                        billInfo.UlDenomination /= 1000;
                        billInfo.BFake = true;
                    }
                }
                
                return billInfo;
            }
        }
        /// <summary>
        /// A denomination or currency with no match gives index 24 from GetBillIndex, which makes
        /// GetBillInfo throw InvalidResponseData. Monitor locks are re-entrant, so the nested call
        /// can take m_ComPort again.
        /// </summary>
        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            lock (m_ComPort)
            {
                Int32 index = GetBillIndex(ulDenom, validatorCurrency);
                return GetBillInfo(index);
            }
        }
        /// <summary>
        /// Nothing is sent when the slot already has the requested flags. Otherwise both masks are
        /// rebuilt from every slot's current flags plus this change, so the other slots keep their
        /// setting.
        /// </summary>
        public void EnableBill(Int32 index, Boolean bEnable, Boolean bEscrow)
        {
            lock (m_ComPort)
            {
                if (index >= MaxBillIndex + 1)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                if (!m_MapBillTab.ContainsKey(index))
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                m_MapBillTab.TryGetValue(index, out BillInfo billInfo);

                if (billInfo.BEnabled != bEnable || billInfo.BEscrow != bEscrow)
                {
                    // Формируете маски
                    Int32 maskEnabled = 0, maskEscrow = 0;
                    foreach (var item in m_MapBillTab)
                    {
                        int currIndex = item.Key;
                        if (item.Value.BEnabled)
                            maskEnabled |= (1 << currIndex);
                        if (item.Value.BEscrow)
                            maskEscrow |= (1 << currIndex);
                    }
                    // Example: with slots 0 and 2 enabled, enabling slot 5 gives 0b100101 = 0x25.
                    // That is sent as 0x00, 0x00, 0x25, high byte first, so slots 16 to 23 sit in
                    // data[0].
                    if (bEnable)
                        maskEnabled |= (1 << index);
                    else
                        maskEnabled &= ~(1 << index);
                    if (bEscrow)
                        maskEscrow |= (1 << index);
                    else
                        maskEscrow &= ~(1 << index);

                    Byte[] data = new Byte[6];

                    // A zero mask leaves its three bytes at zero, which is the same as writing it;
                    // the check only skips the shifts.
                    if (maskEnabled != 0)
                    {
                        data[0] = (Byte)((maskEnabled >> 16) & 0xFF);
                        data[1] = (Byte)((maskEnabled >> 8) & 0xFF);
                        data[2] = (Byte)(maskEnabled & 0xFF);
                    }
                    if (maskEscrow != 0)
                    {
                        data[3] = (Byte)((maskEscrow >> 16) & 0xFF);
                        data[4] = (Byte)((maskEscrow >> 8) & 0xFF);
                        data[5] = (Byte)(maskEscrow & 0xFF);
                    }

                    SendCommand(CC_COMMAND.CC_CMD_ENABLE_BILLS, data);
                    ReadResponse();

                    object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                    int size = ((CC_RSPHDR)rsp).len - 5;
                    if (size != 1 || m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                    // A failed command throws before this point, so the local flags keep their
                    // previous values.
                    billInfo.BEnabled = bEnable;
                    billInfo.BEscrow = bEscrow;
                }
            }
        }
        /// <summary>
        /// Throws through the index overload when GetBillIndex finds no matching slot.
        /// </summary>
        public void EnableBill(UInt64 ulDenom, ValidatorCurrency validatorCurrency, Boolean bEnable, Boolean bEscrow)
        {
            lock (m_ComPort)
            {
                Int32 index = GetBillIndex(ulDenom, validatorCurrency);
                EnableBill(index, bEnable, bEscrow);
            }
        }
        /// <summary>
        /// Unlike EnableBill, this sends the command even when the flag already has the requested
        /// value. The three-byte mask uses the same high-byte-first layout as the enable mask.
        /// </summary>
        public void SetBillSecurity(Int32 index, Boolean bHighSecurity)
        {
            lock (m_ComPort)
            {
                BillInfo billInfo = null;

                if (index >= MaxBillIndex + 1)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                if (!m_MapBillTab.ContainsKey(index))
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                m_MapBillTab.TryGetValue(index, out billInfo);

                // Формируете маску битов
                Int32 index2 = 0;
                foreach (var item in m_MapBillTab)
                {
                    int curIndex2 = item.Key;
                    if (item.Value.BHighSecurity)
                        index2 |= (1 << curIndex2);
                }
                if (bHighSecurity)
                    index2 |= (1 << index);
                else
                    index2 &= ~(1 << index);

                Byte[] data = new Byte[3];
                if (index2 != 0)
                {
                    data[0] = (Byte)((index2 >> 16) & 0xFF);
                    data[1] = (Byte)((index2 >> 8) & 0xFF);
                    data[2] = (Byte)(index2 & 0xFF);
                }

                SendCommand(CC_COMMAND.CC_CMD_SET_SECURITY, data);
                ReadResponse();
                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size != 1 || m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] != 0)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                billInfo.BHighSecurity = bHighSecurity;
            }
        }
        /// <summary>
        /// Throws through the index overload when GetBillIndex finds no matching slot.
        /// </summary>
        public void SetBillSecurity(UInt64 ulDenom, ValidatorCurrency validatorCurrency, Boolean bHighSecurity)
        {
            lock (m_ComPort)
            {
                Int32 index = GetBillIndex(ulDenom, validatorCurrency);
                SetBillSecurity(index, bHighSecurity);
            }
        }
        /// <summary>
        /// Returns fixed English texts. Unlisted codes, including values cast from an arbitrary
        /// data byte, give "Unknown error".
        /// </summary>
        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            switch (code)
            {
                case ValidatorRejectCode.InsertionError: return ("Insertion error");
                case ValidatorRejectCode.DielectricError: return ("Dielectric error");
                case ValidatorRejectCode.PreviouslyInsertedBillRemainsInHeader: return ("Previously inserted bill remains in head");
                case ValidatorRejectCode.CompensationErrorMultiplyingFactorError: return ("Compensation error/multiplying factor error");
                case ValidatorRejectCode.BillTransportError: return ("Bill transport error");
                case ValidatorRejectCode.IdentificationError: return ("Identification error");
                case ValidatorRejectCode.VerificationError: return ("Verification error");
                case ValidatorRejectCode.OpticSensorError: return ("Optic Sensor error");
                case ValidatorRejectCode.RejectByInhibitDenominationError: return ("Return by \"inhibit denomination\" error");
                case ValidatorRejectCode.CapacitanceError: return ("Capacitance error");
                case ValidatorRejectCode.OperationError: return ("Operation error");
                case ValidatorRejectCode.LengthError: return ("Length error");
                case ValidatorRejectCode.BanknoteUvPropertiesDoNotMeetThePredefinedCriteria: return ("Banknote UV properties do not meet the predefined criteria");
                case ValidatorRejectCode.BillTakenWasTreatedAsABarcodeButNoReliableDataCanBeReadFromIt: return ("Bill taken was treated as a barcode but no reliable data can be read from it");
                case ValidatorRejectCode.BarcodeDataWasReadButIsInconsistent: return ("Barcode data was read (at list partially) but is inconsistent");
                case ValidatorRejectCode.BarcodeWasNotReadAsNoSynchronizationWasEstablished: return ("Barcode was not read as no synchronization was established");
                case ValidatorRejectCode.BarcodeWasReadButTrailingDataIsCorrupt: return ("Barcode was read but trailing data is corrupt");
                default: return ("Unknown error");
            }
        }
        /// <summary>
        /// Returns fixed English texts; unlisted codes give "Unknown error".
        /// </summary>
        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            switch (code)
            {
                case ValidatorFailureCode.DropCassetteMotorFailure: return ("Drop Cassette Motor failure");
                case ValidatorFailureCode.TransportMotorSpeedFailure: return ("Transport Motor Speed failure");
                case ValidatorFailureCode.TransportMotorFailure: return ("Transport Motor failure");
                case ValidatorFailureCode.AligningMotorFailure: return ("Aligning Motor failure");
                case ValidatorFailureCode.InitialCassetteStatusFailure: return ("Initial Cassette Status failure");
                case ValidatorFailureCode.OpticSensorsFailure: return ("One of the optic sensors has failed to provide its response");
                case ValidatorFailureCode.InductiveSensorFailure: return ("Inductive sensor failed to respond");
                case ValidatorFailureCode.CapacitanceSensorFailure: return ("Capacitance sensor failed to respond");
                default: return ("Unknown error");
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Decodes count bytes from offset and trims NUL and space characters from both ends, so
        /// fixed-width padded fields come out as plain text.
        /// </summary>
        public String ByteArrayToString(Byte[] array, Int32 offset, Int32 count, Encoding enc)
        {
            char[] chars = new char[enc.GetCharCount(array, offset, count)];
            chars = enc.GetChars(array, offset, count);
            char[] trimArr = { '\0', ' ' };
            return new string(chars).Trim(trimArr);
        }
        /// <summary>
        /// Returns the first slot whose denomination matches and whose currency matches too. A
        /// requested currency of Unknown accepts any currency. With no match it returns
        /// MaxBillIndex + 1, which is 24 and fails every index check here.
        /// </summary>
        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            int retVal = MaxBillIndex + 1;
            foreach (var item in m_MapBillTab)
            {
                if (item.Value.UlDenomination == ulDenom)
                {
                    if (validatorCurrency == ValidatorCurrency.Unknown || item.Value.ValidatorCurrency == validatorCurrency)
                    {
                        retVal = item.Key;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The code is compared case-insensitively. Any code not listed gives Unknown, including
        /// one of another length. Both "UKR" and "UAH" map to UAH.
        /// </summary>
        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            ValidatorCurrency retVal = ValidatorCurrency.Unknown;
            String cc = new string(countryCode);
            switch (cc.ToUpper())
            {
                case ("UKR"):
                case ("UAH"):
                    retVal = ValidatorCurrency.UAH;
                    break;
                case ("RUS"):
                    retVal = ValidatorCurrency.RUB;
                    break;
                case ("USA"):
                    retVal = ValidatorCurrency.USD;
                    break;
                case ("EUR"):
                    retVal = ValidatorCurrency.EUR;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Both outputs are cleared first, so a thrown exception leaves the caller's variables at
        /// None and zero.
        /// </summary>
        public override void Poll(ref ValidatorState validatorState, ref Byte data)
        {
            lock (m_ComPort)
            {
                validatorState = ValidatorState.None;
                data = 0;

                // This fixed frame is written as it stands, without SendCommand, so no CRC is
                // computed for it here.
                Byte[] serviceData = new Byte[] { 0x02, 0x03, 0x06, 0x33, 0xDA, 0x81 };
                WriteToSerialPort(serviceData, 0, serviceData.Length);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    // A one-byte reply of 0xFF or 0x30 throws before any ACK is sent.
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF ||
                        m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0x30)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }

                // One byte gives the state alone. Two bytes give the state and a data byte, which
                // the poll loop reads as a slot index, reject code, failure code or busy value
                // depending on the state.
                if (size == 1)
                {
                    int offset = Marshal.SizeOf(typeof(CC_RSPHDR));
                    validatorState = (ValidatorState)m_RspBuf[offset];
                    data = 0;
                }
                else if (size == 2)
                {
                    validatorState = (ValidatorState)m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))];
                    data = m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 1];
                }
                else
                {
                    // A reply of any other length is answered with NAK and then rejected.
                    SendNAK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                // Only a reply that was parsed without error is acknowledged.
                SendACK();
            }
        }
        /// <summary>
        /// Closes any open port first, then applies the stored baud rate and timeouts with 8 data
        /// bits, no parity and one stop bit. Property changes made while the port was closed take
        /// effect here.
        /// </summary>
        public void OpenSerialPort(String name)
        {
            lock (m_ComPort)
            {
                ClosePort();
                SerialPortFixer.Execute(name);
                m_ComPort.PortName = name;
                m_ComPort.BaudRate = m_BaudRate;
                m_ComPort.Parity = Parity.None;
                m_ComPort.DataBits = 8;
                m_ComPort.StopBits = StopBits.One;
                m_ComPort.ReadTimeout = m_ReadTimeout;
                m_ComPort.WriteTimeout = m_WriteTimeout;

                m_ComPort.Open();
            }
        }

        /// <summary>
        /// With no port set ("-1" or empty) it scans every available port; otherwise it tries only
        /// the configured one. It ends with an open, identified port or throws CantOpenPort.
        /// </summary>
        public override void Detect()
        {
            lock (m_ComPort)
            {
                ClosePort();
                if (m_PortName.Equals("-1") || string.IsNullOrEmpty(m_PortName))
                {
                    var ports = SerialPortManager.AvaliablePorts;
                    var tryedPorts = new List<string>(); // список спроб для діагностики
                    foreach (var port in ports)
                    {
                        // Захист від подвійного захоплення одного COM-порта різними валідаторами.
                        if (!SerialPortManager.ReservePort(port))
                        {
                            // A port that another validator already reserved is skipped and is not
                            // added to the list of tried ports.
                            Logger.Debug($"Порт {port} зайнятий, пропускаємо.");
                            continue;
                        }
                        // A port that fails to open or identify is closed and released again. The
                        // first port that identifies keeps its reservation and becomes m_PortName.
                        tryedPorts.Add(port);
                        try
                        {
                            OpenSerialPort(port);
                            Identify();
                            m_PortName = port;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug($"Порт {port}: CashCode не знайдено ({ex.GetType().Name}: {ex.Message}).");
                            ClosePort();
                            SerialPortManager.ReleasePort(port);
                        }
                    }
                    // The port is still closed here only when every port failed or was reserved
                    // elsewhere. The log lists the ports that were tried.
                    if (!m_ComPort.IsOpen)
                    {
                        Logger.Error("Не вдалось знайти CashCode на жодному з портів: [" + string.Join(", ", tryedPorts.ToArray()) + "]");
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantOpenPort);
                    }
                }
                else
                {
                    // Failures are logged and swallowed here; the open check below turns them into
                    // CantOpenPort.
                    try
                    {
                        SerialPortManager.ReservePort(m_PortName);
                        OpenSerialPort(m_PortName);
                        Identify();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        ClosePort();
                        SerialPortManager.ReleasePort(m_PortName);
                    }
                }
                if (!m_ComPort.IsOpen)
                {
                    Logger.Error("Не вдалось відкрити порт (" + m_PortName + ")");
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantOpenPort);
                }
            }
        }
        /// <summary>
        /// Reads the device identity into the part, serial and asset number fields. Returns true on
        /// every path that does not throw, including when blocked, where nothing is sent.
        /// </summary>
        public override Boolean Identify()
        {
            if (IsBlocked)
            {
                Logger.Warning($"Пристрій заблоковано BlockedState:{BlockedState}. Пропускаємо Identify.");
                return true;
            }

            lock (m_ComPort)
            {
                Int32 sendIdentificationCommandResult = SendIdentificationCommand();
                // A one-byte reply means no identity was returned. If that byte is 0xFF it throws.
                // Otherwise it acknowledges, resets the device, waits one second and asks again; a
                // second one-byte reply throws.
                if (sendIdentificationCommandResult == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                    SendACK();
                    // Reset returns early while blocked, so asking again would only bring back the
                    // one-byte reply; returning here avoids that.
                    if (IsBlocked)
                    {
                        Logger.Warning($"Пристрій заблоковано BlockedState:{BlockedState}. Ідентифікацію пропущено (потрібен Reset), порт {m_ComPort.PortName}.");
                        return true;
                    }

                    Reset();
                    Thread.Sleep(1000);
                    sendIdentificationCommandResult = SendIdentificationCommand();
                    if (sendIdentificationCommandResult == 1)
                    {
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                    }
                }
                // The 34 data bytes split into 15 part-number, 12 serial-number and 7 asset-number
                // bytes, at offsets 0, 15 and 27 after the header. The buffer stays pinned while
                // the three copies run.
                if (sendIdentificationCommandResult == 34)
                {
                    SendACK();
                    GCHandle gch;
                    IntPtr rspPtr;

                    gch = GCHandle.Alloc(m_RspBuf, GCHandleType.Pinned);
                    rspPtr = Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)));
                    Marshal.Copy(rspPtr, m_PartNum, 0, 15);

                    rspPtr = Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)) + 15);
                    Marshal.Copy(rspPtr, m_SerialNum, 0, 12);

                    rspPtr = Marshal.UnsafeAddrOfPinnedArrayElement(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)) + 27);
                    Marshal.Copy(rspPtr, m_AssetNum, 0, 7);

                    gch.Free();
                }
                else
                {
                    // Any other length is acknowledged and then rejected.
                    SendACK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
            }
            return true;
        }
        /// <summary>
        /// Replaces m_MapBillTab with the slots the device reports. A one-byte reply throws, and so
        /// does any length other than 120. A one-byte 0xFF reply throws without an ACK.
        /// </summary>
        public override void InitializeBillTable()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_GET_BILL_TABLE, null);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                    SendACK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                else if (size == 120)
                {
                    SendACK();
                    m_MapBillTab.Clear();
                    // Reads 24 records at a stride of the record struct's size, starting right
                    // after the header. Slots with a zero denomination byte stay out of the map,
                    // so keys can have gaps.
                    for (int i = 0; i < 24; i++)
                    {
                        object oBillTableRec = RawDeserializeEx(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)) + Marshal.SizeOf(typeof(CC_BILLTAB_REC)) * i, typeof(CC_BILLTAB_REC));
                        var billTableRec = (CC_BILLTAB_REC)oBillTableRec;
                        if (billTableRec.bDenom != 0x00)
                        {
                            var bDenomScale = billTableRec.bDenomScale;
                            UInt64 denom = billTableRec.bDenom;
                            // The scale is applied as a power of ten only for values 1 to 9.
                            // Example: denomination 5 with scale 2 gives 500, while scale 0 or 10
                            // and above leaves 5.
                            if (bDenomScale > 0 && bDenomScale < 10)
                            {
                                for (Int32 j = 0; j < bDenomScale; j++)
                                {
                                    denom *= 10;
                                }
                            }
                            // New entries start disabled, not escrowed and at normal security;
                            // UpdateBillTable then fills in the device's flags.
                            BillInfo billInfo = new BillInfo()
                            {
                                UlDenomination = denom,
                                ValidatorCurrency = GetCurrency(billTableRec.szCountryCode),
                                BEnabled = false,
                                BEscrow = false,
                                BHighSecurity = false
                            };
                            m_MapBillTab.Add(i, billInfo);
                        }
                    }
                }
                else
                {
                    SendACK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
            }
        }
        /// <summary>
        /// Reads two 24-bit masks from a 6- or 9-byte reply, enabled slots first and high-security
        /// slots second, and copies them into the slot flags. Bytes past the sixth are not used.
        /// </summary>
        public override void UpdateBillTable()
        {
            lock (m_ComPort)
            {
                SendCommand(CC_COMMAND.CC_CMD_GET_STATUS, null);
                ReadResponse();

                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));

                int size = ((CC_RSPHDR)rsp).len - 5;
                if (size == 1)
                {
                    if (m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] == 0xFF)
                        throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                    SendACK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
                else if (size == 6 || size == 9)
                {
                    SendACK();
                    int index1 = m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR))] << 16 |
                        m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 1] << 8 |
                        m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 2];
                    int index2 = m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 3]<< 16 |
                        m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 4] << 8 |
                        m_RspBuf[Marshal.SizeOf(typeof(CC_RSPHDR)) + 5];
                    // Both masks shift right on each pass, so bit i of each applies to slot i.
                    for (int i = 0; i < 24; i++)
                    {
                        Boolean bEnable = (index1 & 0x0001) != 0;
                        Boolean bSecurity = (index2 & 0x0001) != 0;
                        // Every slot in the table takes both bits, so a slot with both bits clear,
                        // as after the device reinitialized itself, is cleared locally too.
                        if (m_MapBillTab.TryGetValue(i, out BillInfo billInfo))
                        {
                            billInfo.BEnabled = bEnable;
                            billInfo.BHighSecurity = bSecurity;
                        }
                        index1 >>= 0x01;
                        index2 >>= 0x01;
                    }
                }
                else
                {
                    SendACK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }
            }
        }

        /// <summary>
        /// Builds the frame as header, data, then a CRC-16 over header and data. The header's
        /// length byte holds the whole frame size, which must fit in one byte. Nothing is sent back
        /// to the device on error.
        /// </summary>
        void SendCommand(
            CC_COMMAND ccComand,  // CC_CMD_xxx
            Byte[] data      // Set to NULL if not needed
            )
        {
            lock (m_ComPort)
            {
                Int32 dataSize = 0;
                if (data != null)
                    dataSize = data.Length;

                if (!m_ComPort.IsOpen)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantAccessPort);
                // Command values at or past CC_CMD_END are refused before anything is written.
                if (ccComand >= CC_COMMAND.CC_CMD_END)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantAccessPort);

                // Whole frame size: data bytes plus header size plus two CRC bytes. Example: the
                // 6-byte enable mask gives 6 + header size + 2.
                Int32 dataLength = dataSize + Marshal.SizeOf(typeof(CC_CMDHDR)) + 2;

                if (dataLength > 0xFF)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                CC_CMDHDR cmdHdr = new CC_CMDHDR() { sync = SYNC_CHAR, addr = HOST_ADDR, cmd = Convert.ToByte(ccComand), len = Convert.ToByte(dataLength) };

                RawSerializeEx(cmdHdr, m_CmdBuf, 0);
                if (dataSize > 0)
                {
                    data.CopyTo(m_CmdBuf, Marshal.SizeOf(typeof(CC_CMDHDR)));
                }
                // The CRC is stored in native byte order through RawSerializeEx, the same order
                // ReadResponse uses when it reads the device's CRC.
                UInt16 cmdCrc = GetCrc16(m_CmdBuf, (Marshal.SizeOf(typeof(CC_CMDHDR)) + dataSize));
                RawSerializeEx(cmdCrc, m_CmdBuf, (Marshal.SizeOf(typeof(CC_CMDHDR)) + dataSize));

                WriteToSerialPort(m_CmdBuf, 0, dataLength);
            }
        }

        /// <summary>
        /// Loops until exactly count bytes have arrived, since one Read may return fewer. Any
        /// exception, including a read timeout, becomes CantReadPort, and bytes already read stay
        /// in the buffer.
        /// </summary>
        Int32 ReadFromSerialPort(Byte[] buffer, Int32 offset, Int32 count)
        {
            lock (m_ComPort)
            {
                Int32 retVal = 0;
                try
                {
                    while (retVal != count)
                    {
                        retVal += m_ComPort.Read(buffer, offset + retVal, count - retVal);
                    }
                }
                catch
                {
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantReadPort);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Any write exception, including a write timeout, becomes CantWritePort.
        /// </summary>
        void WriteToSerialPort(Byte[] buffer, Int32 offset, Int32 count)
        {
            lock (m_ComPort)
            {
                try
                {
                    m_ComPort.Write(buffer, offset, count);
                }
                catch
                {
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantWritePort);
                }
            }
        }
        /// <summary>
        /// Leaves one whole reply in m_RspBuf from index 0, or throws. The header is read first to
        /// learn the length, then the rest of the frame.
        /// </summary>
        void ReadResponse()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantAccessPort);

                Int32 dataLength = Marshal.SizeOf(typeof(CC_RSPHDR));

                ReadFromSerialPort(m_RspBuf, 0, dataLength);
                object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
                var rspHdr = (CC_RSPHDR)rsp;

                UInt16 rspLength = rspHdr.len;
                // Rejects a length larger than the buffer, or too short to hold a header and CRC,
                // before reading the body.
                if (rspLength > m_RspBuf.Length || rspLength < Marshal.SizeOf(typeof(CC_RSPHDR)) + 2)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);

                dataLength = rspHdr.len - Marshal.SizeOf(typeof(CC_RSPHDR));
                // The body is read before the sync and address check, so the whole frame is
                // consumed from the port even when it is then rejected with NAK.
                ReadFromSerialPort(m_RspBuf, Marshal.SizeOf(typeof(CC_RSPHDR)), dataLength);

                if (rspHdr.sync != SYNC_CHAR || rspHdr.addr != HOST_ADDR)
                {
                    SendNAK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidResponseData);
                }

                // The last two bytes of the frame are the CRC. It is recomputed over everything
                // before them, header included.
                Int32 rspCrcOffs = rspHdr.len - 2;
                UInt16 crc1 = (UInt16)Marshal.ReadInt16(m_RspBuf, rspCrcOffs);
                UInt16 crc2 = GetCrc16(m_RspBuf, rspCrcOffs);
                if (crc1 != crc2)
                {
                    SendNAK();
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.InvalidChecksum);
                }
            }
        }
        /// <summary>
        /// Fixed frame sent after a reply has been accepted.
        /// </summary>
        void SendACK()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantAccessPort);

                Byte[] response = { 0x02, 0x03, 0x06, 0x00, 0xC2, 0x82 };
                WriteToSerialPort(response, 0, response.Length);
            }
        }
        /// <summary>
        /// Fixed frame sent when a reply fails the sync, address, length or checksum rules.
        /// </summary>
        void SendNAK()
        {
            lock (m_ComPort)
            {
                if (!m_ComPort.IsOpen)
                    throw new Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException(ValidatorStatusCode.CantAccessPort);

                Byte[] response = { 0x02, 0x03, 0x06, 0xFF, 0xBA, 0x8D };
                WriteToSerialPort(response, 0, response.Length);
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Bitwise CRC-16, least significant bit first, starting from zero with no final inversion.
        /// 0x8408 is the bit-reversed form of the CCITT polynomial 0x1021. Only the first dataSize
        /// bytes are covered.
        /// </summary>
        static UInt16 GetCrc16(Byte[] pvData, Int32 dataSize)
        {
            UInt32 GenPolynomial = 0x8408;
            UInt32 chkSum = 0x0000;

            for (Int32 i = 0; i < dataSize; i++)
            {
                chkSum ^= pvData[i];

                for (Int32 j = 0; j < 8; ++j)
                {
                    if (0 != (chkSum & 1))
                    {
                        chkSum >>= 1;
                        chkSum ^= GenPolynomial;
                    }
                    else
                        chkSum >>= 1;
                }
            }
            return (UInt16)chkSum;
        }
        /// <summary>
        /// Copies the bytes at offset into a new instance of anyType through a pinned buffer. It
        /// returns null only when the type is larger than the whole array; callers here cast the
        /// result directly.
        /// </summary>
        static object? RawDeserializeEx(Byte[] rawDatas, Int32 offset, Type anyType)
        {
            Int32 rawsize = Marshal.SizeOf(anyType);

            if (rawsize > rawDatas.Length)
                return null;

            GCHandle gch = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);

            object retobj = Marshal.PtrToStructure(buffer, anyType);
            gch.Free();
            return retobj;
        }
        /// <summary>
        /// Writes the marshalled form of anything into rawDatas at offset. If it would not fit,
        /// nothing is written and no error is raised.
        /// </summary>
        static void RawSerializeEx(object anything, Byte[] rawDatas, Int32 offset)
        {
            int rawsize = Marshal.SizeOf(anything);

            if ((rawsize + offset) > rawDatas.Length)
                return;

            GCHandle gch = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(rawDatas, offset);
            Marshal.StructureToPtr(anything, buffer, false);
            gch.Free();
        }
        /// <summary>
        /// Returns the reply length minus five, which Identify uses to tell a one-byte reply from
        /// the 34-byte identity. It takes no lock of its own and is called only inside Identify's
        /// lock.
        /// </summary>
        private int SendIdentificationCommand()
        {
            SendCommand(CC_COMMAND.CC_CMD_IDENTIFICATION, null);
            ReadResponse();
            object rsp = RawDeserializeEx(m_RspBuf, 0, typeof(CC_RSPHDR));
            return ((CC_RSPHDR)rsp).len - 5;
        }
        #endregion

        #region Polling thread procedure
        /// <summary>
        /// Runs until m_ExitEvent is signalled. Each pass waits out the rest of the minimum
        /// interval, polls once and tracks communication errors. An event is raised only when the
        /// state or its data byte differs from the previous pass.
        /// </summary>
        void PollThreadProc()
        {
            // Failed polls in a row; more than ten trigger a reopen and reset.
            int commErrCnt = 0;          // Communication error counter
            Boolean lastCommErr = false; // Last comm state: err or not
            // Compared with lastCommErr, so the error event and the recovery check fire once per
            // change, not on every pass.
            Boolean curCommErr = false;  // Current comm state: err or not

            ValidatorState lastValidatorState = ValidatorState.None;
            Byte lastData = 0;

            // Runs on this thread before the first poll, and is skipped while blocked. A failure
            // raises the error flag, as a failed reopen does below, and polling starts anyway.
            try
            {
                Reset();
            }
            catch (Exception)
            {
                curCommErr = true;
            }
            Stopwatch pollingTimer = new Stopwatch();
            while (true)
            {
                // Zero before the first poll, because the stopwatch starts running only in
                // RestartPollingTimer.
                TimeSpan interval = GetPollingDelay(pollingTimer);
                // Check if we need to exit here
                if (m_ExitEvent.WaitOne(interval, false))
                { return; }

                ValidatorState curValidatorState = ValidatorState.None;
                Byte data = 0x00;

                // This runs before this pass's poll, so it reads lastValidatorState, the state the
                // previous pass polled. If BlockedState is already set, or that state is in
                // BlockValidatorOnStates, an unset BlockedState takes that state. A state in
                // UnlockValidatorOnStates calls UnlockValidator.
                if (settings.ValidatorSettings.BlockValidatorOnError)
                {
                    if (BlockedState != null || BlockValidatorOnStates.Contains(lastValidatorState))
                    {
                        if (BlockedState is null)
                        {
                            BlockedState = lastValidatorState;
                            Logger.Warning($"Блокуємо валідатор на статусі {lastValidatorState}.");
                        }

                        if (UnlockValidatorOnStates.Contains(lastValidatorState))
                        {
                            Logger.Warning($"Розблоковуємо валідатор на статусі {lastValidatorState}.");
                            UnlockValidator();
                        }
                    }
                }

                if (curValidatorState == ValidatorState.None)
                {
                    try
                    {
                        // Restarted just before each poll, so the 200 ms runs from the start of
                        // one poll to the start of the next.
                        RestartPollingTimer(pollingTimer);
                        Poll(ref curValidatorState, ref data);
                        commErrCnt = 0;
                        // A successful poll clears the error count. The error flag is raised while
                        // the current or previous state is DropCassetteStatus.
                        curCommErr = curValidatorState == ValidatorState.DropCassetteStatus || lastValidatorState == ValidatorState.DropCassetteStatus;
                    }
                    catch (Exception)
                    {
                        // A failed poll leaves curValidatorState at None, data at 0 and curCommErr
                        // at its previous value.
                        commErrCnt++;
                    }
                    // Example: on the eleventh failure in a row the port is reopened and reset. If
                    // that throws, the error flag is raised and the count keeps growing, so each
                    // further failure retries the reopen. The name is the one Detect found, since a
                    // failed reopen leaves m_ComPort a new port object without it.
                    if (commErrCnt > 10)
                    {
                        try
                        {
                            OpenSerialPort(m_PortName);
                            Reset();
                            commErrCnt = 0;
                        }
                        catch (Exception)
                        {
                            curCommErr = true;
                        }
                    }
                }
                if (curCommErr && curCommErr != lastCommErr)
                {
                    curCommErr = true;
                    var e = new ValidatorErrorEventArgs();
                    // Post queues the callback on the context captured by m_AsyncOperation. The
                    // direct call runs the handler on this thread.
                    if (m_CallEventsAsync)
                        m_AsyncOperation.Post(m_OnValidatorErrorCallback, e);
                    else
                        OnValidatorError(e);
                }
                // On the change from error back to normal, an Initializing state raises the
                // initializing event here. The switch below raises it again if the state is also
                // new.
                if (!curCommErr && curCommErr != lastCommErr && curValidatorState == ValidatorState.Initializing)
                {
                    if (m_CallEventsAsync)
                        m_AsyncOperation.Post(m_OnInitializingCallback, null);
                    else
                        OnInitializing();
                }
                lastCommErr = curCommErr;
                // Passes with the same state and data byte raise nothing, so a lasting state is
                // reported once. Failed polls repeat None and 0, so only the first of a run is
                // seen.
                if (curValidatorState == lastValidatorState && data == lastData)
                    continue;

                // if a problem with validator was previously fixed and any of above situation is occured, it's time to reset a validator
                CheckCassFullNeedReset(curValidatorState);
                
                // The cassette check above runs only on changes, so its history counts state
                // changes rather than poll passes. The values are saved before dispatch, so a
                // repeat on the next pass is skipped.
                lastValidatorState = curValidatorState;
                lastData = data;
                _mValidatorCurState = curValidatorState;
                switch (curValidatorState)
                {
                    // Power, StackerOpen and DropCassetteOpen all raise the power-up event, told
                    // apart by its two flags: (false, false), (true, false) and (false, true).
                    case ValidatorState.Power:
                        {
                            var eventArgs = new PowerUpEventArgs(false, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, eventArgs);
                            else
                                OnPowerUp(eventArgs);
                        }
                        break;
                    case ValidatorState.StackerOpen:
                        {
                            var eventArgs = new PowerUpEventArgs(true, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, eventArgs);
                            else
                                OnPowerUp(eventArgs);
                        }
                        break;
                    case ValidatorState.DropCassetteOpen:
                        {
                            var eventArgs = new PowerUpEventArgs(false, true);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPowerUpCallback, eventArgs);
                            else
                                OnPowerUp(eventArgs);
                        }
                        break;
                    case ValidatorState.Initializing:
                        {
                            // The table is read again only when the map is empty, as after a
                            // failed read in Open. A failure is logged and the pass goes on with
                            // whatever the map holds.
                            if (m_MapBillTab.Count == 0)
                            {
                                try
                                {
                                    InitializeBillTable();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Не вдалось отримати таблицю купюр: " + ex.Message, ex);
                                }
                            }

                            // Applies the configured security mode to every slot, then reads both
                            // masks back so local flags match the device before listeners hear of
                            // initialization. A failure is logged as the table's read is.
                            try
                            {
                                SetSecurity(settings.ValidatorSettings.SecureMode);
                                UpdateBillTable();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Не вдалось оновити таблицю купюр: " + ex.Message, ex);
                            }

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnInitializingCallback, null);
                            else
                                OnInitializing();
                        }
                        break;
                    case ValidatorState.Idling:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnIdlingCallback, null);
                        else
                            OnIdling();
                        break;
                    case ValidatorState.Accepting:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                        else
                            OnAcceptingBill();
                        break;
                    case ValidatorState.Stacking:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnStackingBillCallback, null);
                        else
                            OnStackingBill();
                        break;
                    case ValidatorState.Returning:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnReturningBillCallback, null);
                        else
                            OnReturningBill();
                        break;
                    case ValidatorState.Disabled:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnDisabledCallback, null);
                        else
                            OnDisabled();
                        break;
                    case ValidatorState.Holding:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
                        else
                            OnHoldingBill();
                        break;
                    case ValidatorState.Busy:
                        {
                            // The data byte is scaled by 100 for the busy event: data 5 gives 500.
                            var eventArgs = new BusyEventArgs((ulong)(data * 100));
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBusyCallback, eventArgs);
                            else
                                OnBusy(eventArgs);
                        }
                        break;
                    case ValidatorState.Rejecting:
                        {

                            // The data byte is cast directly to a reject code; values with no
                            // named member still give "Unknown error" in GetRejectCodeDescr.
                            var eventArgs = new RejectingBillEventArgs((ValidatorRejectCode)data);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnRejectingBillCallback, eventArgs);
                            else
                                OnRejectingBill(eventArgs);
                        }
                        break;
                    case ValidatorState.DropCassetteFull:
                        {

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                            else
                                OnCassetteFull();
                        }
                        break;
                    case ValidatorState.DropCassetteOutOfPosition:
                        {

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
                            else
                                OnCassetteRemoved();
                        }
                        break;
                    case ValidatorState.Jammed:
                        {
                            var eventArgs = new BillJammedEventArgs(true, false);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillJammedCallback, eventArgs);
                            else
                                OnBillJammed(eventArgs);
                        }
                        break;
                    case ValidatorState.Halted:
                        {
                            var eventArgs = new BillJammedEventArgs(false, true);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillJammedCallback, eventArgs);
                            else
                                OnBillJammed(eventArgs);
                        }
                        break;
                    case ValidatorState.Cheated:
                        {

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnCheatedCallback, null);
                            else
                                OnCheated();
                        }
                        break;
                    case ValidatorState.Paused:
                        {

                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnPauseCallback, null);
                            else
                                OnPause();
                        }
                        break;
                    case ValidatorState.Failure:
                        {

                            // The data byte is cast directly to a failure code, as with reject
                            // codes.
                            var eventArgs = new FailureEventArgs((ValidatorFailureCode)data);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnFailureCallback, eventArgs);
                            else
                                OnFailure(eventArgs);
                        }
                        break;
                    case ValidatorState.BillInEscrow:
                        {

                            // Here the data byte is the slot index. GetBillInfo applies the
                            // divide-by-1000 rule and throws for a slot that is not in the table;
                            // that is logged and no event is raised.
                            BillInfo billInfo;
                            try
                            {
                                billInfo = GetBillInfo(data);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Невідомий номінал у слоті " + data + ": " + ex.Message, ex);
                                break;
                            }
                            var eventArg = new EscrowBillEventArgs(billInfo.UlDenomination, billInfo.ValidatorCurrency);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnEscrowBillCallback, eventArg);
                            else
                                OnEscrowBill(eventArg);
                        }
                        break;
                    case ValidatorState.BillStacked:
                        {
                            BillInfo billInfo;
                            try
                            {
                                billInfo = GetBillInfo(data);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Невідомий номінал у слоті " + data + ": " + ex.Message, ex);
                                break;
                            }
                            // The BFake flag from GetBillInfo is passed on. A stored denomination
                            // above 1000 is reported divided by 1000 and flagged.
                            var eventArg = new BillStackedEventArgs(billInfo.UlDenomination, billInfo.ValidatorCurrency, BillType.Undefined, billInfo.BFake);
                            if (m_CallEventsAsync)
                                m_AsyncOperation.Post(m_OnBillStackedCallback, eventArg);
                            else
                                OnBillStacked(eventArg);
                        }
                        break;
                    case ValidatorState.BillReturned:
                        if (m_CallEventsAsync)
                            m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
                        else
                            OnBillReturned();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns zero before the first poll, otherwise the rest of the 200 ms minimum, floored at
        /// zero. Example: a poll that took 150 ms leaves 50 ms, and one that took 300 ms leaves
        /// none.
        /// </summary>
        TimeSpan GetPollingDelay(Stopwatch stopwatch)
        {
            if (!stopwatch.IsRunning)
                return TimeSpan.Zero;

            var delayInMilliseconds =
                MinimalPollDelay - stopwatch.ElapsedMilliseconds;

            var delayBeforeNextPoll = Math.Max
                (delayInMilliseconds, 0);

            var delayTimeSpan = TimeSpan.FromMilliseconds
                (delayBeforeNextPoll);

            return delayTimeSpan;
        }

        void RestartPollingTimer(Stopwatch stopwatch)
        {
            // Reset followed by Start sets the elapsed time to zero and keeps it running.
            stopwatch.Reset();
            stopwatch.Start();
        }

        /// <summary>
        /// Проверяет, есть ли в списке три последовательные пары статусов DropCassetteFull и Disabled
        /// </summary>
        private static bool HasThreeConsecutiveSequences(List<ValidatorState> statuses)
            {
            // Counts Full-then-Disabled pairs in a row. A match skips the pair's second element,
            // while a mismatch resets the count and advances one element. Example: Disabled, Full,
            // Disabled, Full, Disabled, Full, Disabled finds pairs at 1, 3 and 5 and returns true.
            int consecutiveCount = 0;

            for (int i = 0; i < statuses.Count - 1; i++)
                {
                if (statuses[i] == ValidatorState.DropCassetteFull &&
                    statuses[i + 1] == ValidatorState.Disabled)
                    {
                    consecutiveCount++;
                    i++; // пропускаем i+1, чтобы искать следующую пару
                    }
                else
                    {
                    consecutiveCount = 0;
                    }

                if (consecutiveCount == 3)
                    {
                    return true;
                    }
                }

            return false;
            }

        /// <summary>
        /// Определяет, нужно ли сбрасывать купюроприемник из-за проблемы с кассетой
        /// на основе последовательности статусов.
        /// </summary>
        private bool CheckCassFullNeedReset(ValidatorState state)
            {
            // Initializing clears the history and the flag. Reopening and resetting the port
            // further down is the only effect outside this history.
            if (state == ValidatorState.Initializing)
            {
                lastStates.Clear();
                _hasCassFull = false;
                return false;
            }
            // 1. Проверка и сброс истории:
            // Если в списке уже 9 элементов, очищаем его и сбрасываем флаг.
            if (lastStates.Count == 9)
                {
                // The reset check runs when the eighth entry is added. An eighth entry without
                // three pairs is followed by a ninth, and the next call then starts over from an
                // empty list.
                lastStates.Clear();
                _hasCassFull = false;
                }

            // 2. Обновление флага:
            // Если флага еще нет и текущий статус - DropCassetteFull, поднимаем флаг.
            if (!_hasCassFull && state == ValidatorState.DropCassetteFull)
                {
                // The first DropCassetteFull starts collection; until then Disabled states are
                // ignored.
                _hasCassFull = true;
                }

            // 3. Обработка статусов:
            // Проверяем, является ли состояние Disabled или DropCassetteFull.
            bool isTargetRange = _hasCassFull &&
                                 state is (ValidatorState.Disabled or ValidatorState.DropCassetteFull);

            // Any other state returns without touching the history, so other states in between do
            // not break a sequence, and the flag stays set.
            if (!isTargetRange)
                {
                // Если состояние не подходит, прерываем.
                return false;
                }

            // Если состояние нужное — добавляем в список.
            lastStates.Add(state);

            // 4. Финальная проверка:
            // Если мы собрали ровно 8 элементов и среди них есть серия из 3-х
            // последовательных пар DropCassetteFull и Disabled.
            if (lastStates.Count == 8 && HasThreeConsecutiveSequences(lastStates))
                {
                // Reached only when the eighth entry completes three pairs in a row, for example
                // Full, Disabled, Full, Disabled, Full, Disabled plus two more. The port is
                // reopened and the device reset, and failures are swallowed so polling carries on.
                lastStates.Clear();
                Logger.Warning("Куп залип на статусах CassetteFull і Disabled, кидаємо Reset...");
                try
                    {
                    OpenSerialPort(m_ComPort.PortName);
                    Reset();
                    }
                catch
                    {
                    // ignored
                    }
                return true; // Сигнал о том, что нужен сброс
                }

            return false;
            }

        #endregion
    }
}
