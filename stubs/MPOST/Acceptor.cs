/*
 * STAND-IN for MEI's MPOST Acceptor (the vendor library is not served), with only the members
 * CashFlowValidator and the link code in 031's MPost.cs (Worker, DataLinkLayer) call. Open opens
 * the serial port at 9600 baud, 8 data bits, no parity (what the validator device stand-in speaks;
 * a pseudo-terminal takes no parity), starts the Worker thread that polls with omnibus commands,
 * waits for the first reply, reads the identity and the note value table with auxiliary queries
 * and raises OnConnected. ProcessReply reads each omnibus reply's status bytes (byte 0: idling,
 * accepting, escrowed, stacking, stacked, returning, returned; byte 1: cheated, rejected, jammed,
 * stacker full, cash box attached, paused; byte 2: power up, invalid command, failure and the
 * note's value index in bits 3-5; byte 3: stalled) and raises an event for each change.
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Text;

namespace MPOST
{
    public enum PowerUp
    {
        A,
        B,
        C
    }

    /// <summary>
    /// Lists fewer states than MPOST's State enum, which also has calibration and download states.
    /// ProcessReply only ever sets Idling, Accepting, Escrow, Stacking, Stacked, Returning,
    /// Returned, Rejected, Stalled and Failed; Open and Close set Connecting and Disconnected.
    /// </summary>
    public enum State
    {
        Disconnected,
        Connecting,
        Idling,
        Accepting,
        Escrow,
        Stacking,
        Stacked,
        Returning,
        Returned,
        Rejected,
        Stalled,
        Failed
    }

    public enum BNFStatus
    {
        Unknown,
        OK,
        NotAttached,
        Error
    }

    public delegate void ConnectedEventHandler(object sender, EventArgs e);
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);
    public delegate void EscrowEventHandler(object sender, EventArgs e);
    public delegate void StackedEventHandler(object sender, EventArgs e);
    public delegate void ReturnedEventHandler(object sender, EventArgs e);
    public delegate void RejectedEventHandler(object sender, EventArgs e);
    public delegate void PowerUpEventHandler(object sender, EventArgs e);
    public delegate void CheatedEventHandler(object sender, EventArgs e);
    public delegate void CashBoxAttachedEventHandler(object sender, EventArgs e);
    public delegate void CashBoxRemovedEventHandler(object sender, EventArgs e);
    public delegate void JamDetectedEventHandler(object sender, EventArgs e);
    public delegate void JamClearedEventHandler(object sender, EventArgs e);
    public delegate void PauseDetectedEventHandler(object sender, EventArgs e);
    public delegate void PauseClearedEventHandler(object sender, EventArgs e);
    public delegate void OnFailureEventHandler(object sender, EventArgs e);
    public delegate void StackerFullEventHandler(object sender, EventArgs e);

    public class Acceptor
    {
        /// <summary>
        /// Message types (high nibble of the first payload byte) and auxiliary query codes.
        /// </summary>
        internal const byte OmnibusCommand = 0x10;
        internal const byte OmnibusReply = 0x20;
        internal const byte AuxiliaryCommand = 0x60;
        internal const byte QuerySerialNumber = 0x05;
        internal const byte QueryApplicationPN = 0x06;
        internal const byte QueryDeviceType = 0x07;
        internal const byte QueryVariantPN = 0x08;
        internal const byte QueryValueTable = 0x0A;
        internal const byte QueryApplicationID = 0x0E;
        internal const byte QueryVariantID = 0x0F;

        internal SerialPort port = new SerialPort();
        internal bool inSoftResetOneSecondIgnore;
        internal readonly ManualResetEvent stopWorkerThread = new ManualResetEvent(false);
        internal readonly AutoResetEvent signalMainThreadEvent = new AutoResetEvent(false);
        internal readonly MessageQueue messageQueue = new MessageQueue();
        internal readonly ConcurrentQueue<CommandResult> replyQueue = new ConcurrentQueue<CommandResult>();
        internal readonly AutoResetEvent replyQueuedEvent = new AutoResetEvent(false);
        internal readonly ManualResetEvent notInProcessReplyEvent = new ManualResetEvent(true);

        private readonly ManualResetEvent linkUp = new ManualResetEvent(false);
        private Thread workerThread;
        private PowerUp powerUpMode;
        private bool secureMode;
        private bool stackRequested;
        private bool returnRequested;
        private byte lastStatus0, lastStatus1, lastStatus2;
        private bool powerUpPending;

        public event ConnectedEventHandler OnConnected;
        public event DisconnectedEventHandler OnDisconnected;
        public event EscrowEventHandler OnEscrow;
        public event StackedEventHandler OnStacked;
        public event ReturnedEventHandler OnReturned;
        public event RejectedEventHandler OnRejected;
        public event PowerUpEventHandler OnPowerUp;
        public event CheatedEventHandler OnCheated;
        public event CashBoxAttachedEventHandler OnCashBoxAttached;
        public event CashBoxRemovedEventHandler OnCashBoxRemoved;
        public event JamDetectedEventHandler OnJamDetected;
        public event JamClearedEventHandler OnJamCleared;
        public event PauseDetectedEventHandler OnPauseDetected;
        public event PauseClearedEventHandler OnPauseCleared;
        public event OnFailureEventHandler OnFailure;
        public event StackerFullEventHandler OnStackerFull;
        public event EventHandler OnNoResponsed;

        /// <summary>
        /// Milliseconds the link waits for the first byte of a reply.
        /// </summary>
        public int TransactionTimeout { get; set; } = 500;

        public bool Connected { get; private set; }
        public string DevicePortName { get; private set; }
        public State DeviceState { get; private set; } = State.Disconnected;
        public bool EnableAcceptance { get; set; }
        public bool CashBoxAttached { get; private set; }
        public bool CashBoxFull { get; private set; }
        public BNFStatus BNFStatus => BNFStatus.Unknown;

        /// <summary>
        /// The note in escrow, or the last one stacked or returned.
        /// </summary>
        public Bill Bill { get; private set; } = new Bill();

        public Bill[] BillValues { get; private set; }
        /// <summary>
        /// Derived from BillValues, with one entry per value-table note, all true. It has no
        /// setter, so individual notes cannot be enabled or disabled as they can through MPOST's
        /// BillValueEnables. Acceptance is only switched as a whole by EnableAcceptance, which
        /// ConstructOmnibusCommand writes as 0x7F or 0x00 into the next omnibus command. Before
        /// Open has read the table it is null.
        /// </summary>
        public bool[] BillValueEnables => BillValues?.Select(_ => true).ToArray();

        /// <summary>
        /// Both capabilities are fixed at true here, with no query of the device, whereas MPOST's
        /// Cap properties depend on what the connected model supports.
        /// </summary>
        public bool CapDeviceType => true;
        public bool CapDeviceSerialNumber => true;
        public string DeviceType { get; private set; }
        public string DeviceSerialNumber { get; private set; }
        public string ApplicationID { get; private set; }
        public string ApplicationPN { get; private set; }
        public string VariantID { get; private set; }
        public string VariantPN { get; private set; }

        /// <summary>
        /// Opens the port and waits up to three seconds for the device's first reply; without one
        /// the port is closed again and Connected stays false.
        /// </summary>
        public void Open(string portName, PowerUp powerUp)
        {
            if (Connected)
            {
                return;
            }
            DevicePortName = portName;
            powerUpMode = powerUp;
            DeviceState = State.Connecting;
            port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One) { WriteTimeout = 1000 };
            port.Open();

            stopWorkerThread.Reset();
            linkUp.Reset();
            workerThread = new Thread(new Worker(this).MessageLoopThread) { IsBackground = true, Name = "MPOST" };
            workerThread.Start();

            if (!linkUp.WaitOne(3000))
            {
                Close();
                return;
            }

            DeviceSerialNumber = Query(QuerySerialNumber);
            DeviceType = Query(QueryDeviceType);
            ApplicationID = Query(QueryApplicationID);
            ApplicationPN = Query(QueryApplicationPN);
            VariantID = Query(QueryVariantID);
            VariantPN = Query(QueryVariantPN);
            BillValues = ParseValueTable(Query(QueryValueTable));

            Connected = true;
            OnConnected?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            if (workerThread != null)
            {
                stopWorkerThread.Set();
                signalMainThreadEvent.WaitOne(3000);
                workerThread = null;
            }
            lock (port)
            {
                port.Close();
            }
            Connected = false;
            DeviceState = State.Disconnected;
        }

        public void SoftReset()
        {
            inSoftResetOneSecondIgnore = true;
            messageQueue.PostMessage(new byte[] { AuxiliaryCommand, 0x7F, 0x7F, 0x7F }, false);
        }

        public void EscrowStack()
        {
            PostOmnibus(stack: true);
        }

        public void EscrowReturn()
        {
            PostOmnibus(stack: false);
        }

        public void EnableSecureMode(bool enable)
        {
            secureMode = enable;
        }

        public void RaiseConnectedEvent() => OnConnected?.Invoke(this, EventArgs.Empty);
        public void RaiseDisconnectedEvent() => OnDisconnected?.Invoke(this, EventArgs.Empty);
        public void RaiseCashBoxRemovedEvent() => OnCashBoxRemoved?.Invoke(this, EventArgs.Empty);
        public void RaiseReturnedEvent() => OnReturned?.Invoke(this, EventArgs.Empty);
        internal void RaiseOnNoResponsed() => OnNoResponsed?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Fills an omnibus command from startIndex: the enabled notes, the escrow mode with a
        /// pending stack or return request (sent once), and the power-up policy.
        /// </summary>
        internal void ConstructOmnibusCommand(byte[] payload, byte controlCode, int startIndex)
        {
            lock (messageQueue)
            {
                payload[0] = controlCode;
                payload[startIndex] = (byte)(EnableAcceptance ? 0x7F : 0x00);
                byte operation = 0x10;
                if (secureMode)
                {
                    operation |= 0x02;
                }
                if (stackRequested)
                {
                    operation |= 0x20;
                }
                if (returnRequested)
                {
                    operation |= 0x40;
                }
                payload[startIndex + 1] = operation;
                payload[startIndex + 2] = (byte)((int)powerUpMode << 2);
                stackRequested = false;
                returnRequested = false;
            }
        }

        internal void ProcessReply(byte[] reply)
        {
            try
            {
                if (reply.Length < 11 || (reply[2] & 0xF0) != OmnibusReply)
                {
                    return;
                }
                byte s0 = reply[3], s1 = reply[4], s2 = reply[5], s3 = reply[6];
                linkUp.Set();

                CashBoxAttached = (s1 & 0x10) != 0;
                CashBoxFull = (s1 & 0x08) != 0;
                DeviceState = (s3 & 0x01) != 0 ? State.Stalled
                    : (s2 & 0x04) != 0 ? State.Failed
                    : (s0 & 0x04) != 0 ? State.Escrow
                    : (s0 & 0x08) != 0 ? State.Stacking
                    : (s0 & 0x10) != 0 ? State.Stacked
                    : (s0 & 0x20) != 0 ? State.Returning
                    : (s0 & 0x40) != 0 ? State.Returned
                    : (s1 & 0x02) != 0 ? State.Rejected
                    : (s0 & 0x02) != 0 ? State.Accepting
                    : State.Idling;

                byte rose0 = (byte)(s0 & ~lastStatus0), rose1 = (byte)(s1 & ~lastStatus1), rose2 = (byte)(s2 & ~lastStatus2);
                byte fell1 = (byte)(lastStatus1 & ~s1);
                lastStatus0 = s0;
                lastStatus1 = s1;
                lastStatus2 = s2;
                if (!Connected)
                {
                    return;
                }

                if ((rose2 & 0x01) != 0)
                {
                    powerUpPending = true;
                    OnPowerUp?.Invoke(this, EventArgs.Empty);
                    return;
                }
                if (powerUpPending && (s2 & 0x01) == 0)
                {
                    powerUpPending = false;
                    OnConnected?.Invoke(this, EventArgs.Empty);
                }
                if ((rose0 & 0x04) != 0)
                {
                    int index = (s2 >> 3) & 0x07;
                    Bill = index >= 1 && index <= (BillValues?.Length ?? 0) ? BillValues[index - 1] : new Bill();
                    OnEscrow?.Invoke(this, EventArgs.Empty);
                }
                if ((rose0 & 0x10) != 0)
                {
                    OnStacked?.Invoke(this, EventArgs.Empty);
                }
                if ((rose0 & 0x40) != 0)
                {
                    OnReturned?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x02) != 0)
                {
                    OnRejected?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x01) != 0)
                {
                    OnCheated?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x04) != 0)
                {
                    OnJamDetected?.Invoke(this, EventArgs.Empty);
                }
                if ((fell1 & 0x04) != 0)
                {
                    OnJamCleared?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x08) != 0)
                {
                    OnStackerFull?.Invoke(this, EventArgs.Empty);
                }
                if ((fell1 & 0x10) != 0)
                {
                    OnCashBoxRemoved?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x10) != 0)
                {
                    OnCashBoxAttached?.Invoke(this, EventArgs.Empty);
                }
                if ((rose1 & 0x20) != 0)
                {
                    OnPauseDetected?.Invoke(this, EventArgs.Empty);
                }
                if ((fell1 & 0x20) != 0)
                {
                    OnPauseCleared?.Invoke(this, EventArgs.Empty);
                }
                if ((rose2 & 0x04) != 0)
                {
                    OnFailure?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                notInProcessReplyEvent.Set();
            }
        }

        private void PostOmnibus(bool stack)
        {
            var payload = new byte[4];
            lock (messageQueue)
            {
                stackRequested = stack;
                returnRequested = !stack;
                ConstructOmnibusCommand(payload, OmnibusCommand, 1);
            }
            messageQueue.PostMessage(payload, false);
        }

        /// <summary>
        /// Sends one auxiliary query through the worker and returns the reply's data as text, or
        /// an empty string when no reply came.
        /// </summary>
        private string Query(byte code)
        {
            while (replyQueue.TryDequeue(out _))
            {
            }
            replyQueuedEvent.Reset();
            messageQueue.PostMessage(new byte[] { AuxiliaryCommand, 0x00, 0x00, code }, true);
            if (!replyQueuedEvent.WaitOne(3000) || !replyQueue.TryDequeue(out CommandResult result) || result.Result.Length < 6)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(result.Result, 3, result.Result.Length - 5);
        }

        /// <summary>
        /// The value table is a run of 8-character entries: the country code and the value in five
        /// digits, for example "UAH00050".
        /// </summary>
        private static Bill[] ParseValueTable(string table)
        {
            var bills = new List<Bill>();
            for (int i = 0; i + 8 <= table.Length; i += 8)
            {
                bills.Add(new Bill(table.Substring(i, 3), double.Parse(table.Substring(i + 3, 5)), '*', '*', '*', '*'));
            }
            return bills.ToArray();
        }
    }
}
