/*
 * Gives serial cash-acceptor drivers a shared base: each driver implements the abstract device
 * operations (open, poll, enable, identify, bill table), while this class owns the port defaults,
 * fixed-size exchange buffers, the bill map and the poll thread's exit signal. Device events reach
 * subscribers either directly through the virtual OnX methods or, when m_CallEventsAsync is set,
 * through cached SendOrPostCallback delegates that m_AsyncOperation posts to the synchronization
 * context installed in the constructor. BlockedState is cached in memory and mirrored in local
 * storage so it survives restarts; every change raises VlaidatorBlocked, and UnlockValidator
 * clears it and reopens the port. Close, ReInitialization and Dispose all go through
 * DisposeInternal, which stops the poll thread before the port is released.
 */
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.DI;
using Galdelin.Kiosk.Utilities.Common.Threading;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.CashValidator.Objects;
using Galdelin.Kiosk.Interfaces.Exceptions;
using Garvifen.BusinessObjects;
using Serilog;
using SettingsConfig;
using SettingsConfig.Sections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    using Validators = global::Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Dispose is the IDisposable entry point; it does everything Close does and also tears down
    /// the synchronization context, so an instance should not be reopened after Dispose.
    /// </summary>
    public abstract class BaseValidator : IDisposable, ICashValidator, IBaseCashValidator
    {
        /// <summary>
        /// Static, so every driver instance logs under the BaseValidator context rather than its
        /// own derived type.
        /// </summary>
        private readonly static Serilog.ILogger Logger = Log.ForContext(typeof(BaseValidator));
        /// <summary>
        /// Created by CreateSyncContext in the constructor and installed as the constructing
        /// thread's current context; m_AsyncOperation captures it, so posted event callbacks run
        /// there. DisposeSynchronizationContext disposes it and sets it to null.
        /// </summary>
        protected SingleThreadSynchronizationContext _synchronizationContext;

        private SettingsConfig.Settings _settings;
        private static StorageManager _storageManager;

        protected SettingsConfig.Settings Settings
        {
            // Resolved on first use. If the resolve yields null, ??= stores null, so the next
            // access tries to resolve again instead of keeping a failed result.
            get { return _settings ??= DependencyManager.Resolve<SettingsConfig.SettingsManager>()?.Settings; }
        }

        /// <summary>
        /// Null whenever Settings is null; callers such as BlockValidatorOnError guard with ?. and
        /// ?? false.
        /// </summary>
        protected ValidatorSettings ValidatorSettings
        {
            get { return Settings?.ValidatorSettings; }
        }
        protected static StorageManager StorageManager
        {
            // The backing field is static, so the first access by any driver instance resolves the
            // manager, and all instances then share the same storage.
            get { return _storageManager ??= DependencyManager.Resolve<StorageManager>(); }
        }

        protected ValidatorData StorageData
        {
            // Holds the persisted BlockedState value, which is read and written through this
            // object.
            get { return StorageManager.Storage.ValidatorData; }
        }

        #region Последовательный порт.
        // Последовательный порт, если он существует.
        protected SerialPort m_ComPort;	// Последовательный порт валидатора купюр.
        /// <summary>
        /// Set to 9600 in the constructor.
        /// </summary>
        protected int m_BaudRate;	// Скорость обмена данными последовательного порта.
        protected string m_PortName;	// Название (идентификатор) последовательного порта.
        /// <summary>
        /// Both timeouts are set to 2000 in the constructor.
        /// </summary>
        protected int m_ReadTimeout;	// Время ожидания окончания ответа от валидатора.
        protected int m_WriteTimeout;	// Время ожидания окончания выдачи команды валидатору.
        #endregion

        /// <summary>
        /// An AutoResetEvent releases exactly one waiting thread per Set and then clears itself.
        /// Two Sets with no waiter in between therefore count as a single signal. It starts
        /// unsignaled.
        /// </summary>
        public System.Threading.AutoResetEvent ChangePollStatusOnIdling { get; } = new System.Threading.AutoResetEvent(false);
        #region Обмен с валидатором.
        /// <summary>
        /// Both buffers are allocated at m_MaxBufLen (255) bytes in the constructor and replaced
        /// with fresh zeroed arrays in DisposeInternal, so a reopened driver never sees data from
        /// an earlier exchange.
        /// </summary>
        protected byte[] m_CmdBuf;    // Буфер передачи.
        protected byte[] m_RspBuf;    // Буфер приема.
        #endregion

        /// <summary>
        /// Fixed lengths of 16, 14 and 7 bytes are set in the constructor and again in
        /// DisposeInternal. Drivers that fill these arrays must stay within those lengths.
        /// </summary>
        protected byte[] m_PartNum;	// Номер запчасти валидатора.
        protected byte[] m_SerialNum;	// Серийный номер валидатора.
        protected byte[] m_AssetNum;	// Инвентарный номер валидатора.

        /// <summary>
        /// Starts as PowerUp and is set back to PowerUp by DisposeInternal.
        /// </summary>
        protected ValidatorState _mValidatorCurState;	// Текущее состояние валидатора купюр.
        /// <summary>
        /// Read by HasBNF. The virtual BNFState property does not read this field and returns None
        /// unless a driver overrides it.
        /// </summary>
        protected ValidatorBNFState _mValidatorBNFState;	// Признак наличия диспенсера купюр и его состояния.

        protected const int m_MaxBufLen = 255;	// Максимальная длина буфера приема/передачи.

        /// <summary>
        /// Keyed by int bill index. It is readonly, so the dictionary instance is never replaced;
        /// DisposeInternal clears its contents, so a reopened driver must fill it again.
        /// </summary>
        protected readonly Dictionary<int, BillInfo> m_MapBillTab;	// Карта распознавания купюр.
        protected const int m_MaxTabSize = 24;	// Максимальное количество купюр.

        #region Поток опроса валидатора на наличие событий.
        /// <summary>
        /// True by default. When true, CallOnVlaidatorBlocked posts the event through
        /// m_AsyncOperation; when false, it raises the event on the calling thread.
        /// </summary>
        protected bool m_CallEventsAsync;   // Признак вызова событий в отдельном потоке.
        /// <summary>
        /// Stays null until a driver starts a thread. DisposeInternal joins it only when it is
        /// non-null and alive, and UnlockValidator compares the current thread against it.
        /// </summary>
        protected Thread m_PollThread;	// Поток опроса валидатора купюр на наличие событий.
        /// <summary>
        /// A ManualResetEvent stays signaled until Reset, so a poll loop sees the exit request on
        /// any later wait. DisposeInternal resets it after the join so that a thread started after
        /// reopening does not exit at once.
        /// </summary>
        protected readonly ManualResetEvent m_ExitEvent;	        // Событие, сигнализирующее потоку опроса валидатора о необходимости завершиться.
        #endregion

        #region Callback функции.
        /// <summary>
        /// Created right after CreateSyncContext, so it captures the context just installed on this
        /// thread, and Post queues callbacks to that context.
        /// </summary>
        protected readonly AsyncOperation m_AsyncOperation;
        /// <summary>
        /// The constructor creates each delegate once, so every post reuses the same delegate
        /// instead of allocating a new one. Each delegate wraps a public XxxCallback method that
        /// casts its object argument and calls the matching OnX method.
        /// </summary>
        protected readonly SendOrPostCallback m_OnPowerUpCallback;
        protected readonly SendOrPostCallback m_OnInitializingCallback;
        protected readonly SendOrPostCallback m_OnIdlingCallback;
        protected readonly SendOrPostCallback m_OnAcceptingBillCallback;
        protected readonly SendOrPostCallback m_OnStackingBillCallback;
        protected readonly SendOrPostCallback m_OnReturningBillCallback;
        protected readonly SendOrPostCallback m_OnHoldingBillCallback;
        protected readonly SendOrPostCallback m_OnDisabledCallback;
        protected readonly SendOrPostCallback m_OnBusyCallback;
        protected readonly SendOrPostCallback m_OnRejectingBillCallback;
        protected readonly SendOrPostCallback m_OnCassetteFullCallback;
        protected readonly SendOrPostCallback m_OnCassetteRemovedCallback;
        protected readonly SendOrPostCallback m_OnBillJammedCallback;
        protected readonly SendOrPostCallback m_OnCheatedCallback;
        protected readonly SendOrPostCallback m_OnPauseCallback;
        protected readonly SendOrPostCallback m_OnFailureCallback;
        protected readonly SendOrPostCallback m_OnEscrowBillCallback;
        protected readonly SendOrPostCallback m_OnBillStackedCallback;
        protected readonly SendOrPostCallback m_OnBillTransferedToStackerback;
        protected readonly SendOrPostCallback m_OnBillReturnedCallback;
        protected readonly SendOrPostCallback m_OnValidatorErrorCallback;
        protected readonly SendOrPostCallback m_OnBillDispensedCallback;
        protected readonly SendOrPostCallback m_OnBillDispensingCallback;
        protected readonly SendOrPostCallback m_OnFloatedCallback;
        protected readonly SendOrPostCallback m_OnFloatingCallback;
        protected readonly SendOrPostCallback m_OnEmptyingCallback;
        protected readonly SendOrPostCallback m_OnEmptiedCallback;
        protected readonly SendOrPostCallback m_OnSmartEmptyingCallback;
        protected readonly SendOrPostCallback m_OnSmartEmptiedCallback;
        protected readonly SendOrPostCallback m_OnHopperJammedCallback;
        protected readonly SendOrPostCallback m_OnIncompleteFloatCallback;
        protected readonly SendOrPostCallback m_OnIncompletePayoutCallback;
        protected readonly SendOrPostCallback m_OnNoteHeldInBezelCallback;
        protected readonly SendOrPostCallback m_OnNoteStoredCallback;
        protected readonly SendOrPostCallback m_OnJamRecoveryCallback;
        protected readonly SendOrPostCallback m_OnErrorDuringPayoutCallback;
        protected readonly SendOrPostCallback m_OnNoteIntoStoreAtResetCallback;
        protected readonly SendOrPostCallback m_OnNoteIntoStackerAtResetCallback;
        protected readonly SendOrPostCallback m_OnNoteDispensedAtResetCallback;
        protected readonly SendOrPostCallback m_OnPayoutHaltedCallback;
        protected readonly SendOrPostCallback m_OnResetedCallback;
        protected readonly SendOrPostCallback m_OnVlaidatorBlockedCallback;
        #endregion

        /// <summary>
        /// Sets the port and buffer defaults, then creates the synchronization context before the
        /// AsyncOperation, then binds all callback delegates.
        /// </summary>
        protected BaseValidator()
        {
            m_BaudRate = 9600;
            // Kept as the initial port name until a driver assigns a real one through the abstract
            // PortName property.
            m_PortName = "-1";
            m_ReadTimeout = 2000;
            m_WriteTimeout = 2000;
            _mValidatorCurState = ValidatorState.PowerUp;
            m_CmdBuf = new byte[m_MaxBufLen];
            m_RspBuf = new byte[m_MaxBufLen];
            m_PartNum = new byte[16];
            m_SerialNum = new byte[14];
            m_AssetNum = new byte[7];
            m_CallEventsAsync = true;
            m_PollThread = null;
            m_MapBillTab = new Dictionary<int, BillInfo>();
            // Starts with an unopened SerialPort, so ClosePort's lock on m_ComPort always has a
            // non-null object.
            m_ComPort = new SerialPort();
            m_ExitEvent = new ManualResetEvent(false);

            // Must run before CreateOperation. AsyncOperationManager captures the thread's current
            // SynchronizationContext, so reversing these two lines would bind posted events to
            // whatever context existed before.
            CreateSyncContext();
            m_AsyncOperation = AsyncOperationManager.CreateOperation(null);

            // Method-group conversions happen here once. Each field then keeps the same delegate
            // instance for the lifetime of the object.
            m_OnPowerUpCallback = OnPowerUpCallback;
            m_OnInitializingCallback = OnInitializingCallback;
            m_OnIdlingCallback = OnIdlingCallback;
            m_OnAcceptingBillCallback = OnAcceptingBillCallback;
            m_OnStackingBillCallback = OnStackingBillCallback;
            m_OnReturningBillCallback = OnReturningBillCallback;
            m_OnHoldingBillCallback = OnHoldingBillCallback;
            m_OnDisabledCallback = OnDisabledCallback;
            m_OnBusyCallback = OnBusyCallback;
            m_OnRejectingBillCallback = OnRejectingBillCallback;
            m_OnCassetteFullCallback = OnCassetteFullCallback;
            m_OnCassetteRemovedCallback = OnCassetteRemovedCallback;
            m_OnBillJammedCallback = OnBillJammedCallback;
            m_OnCheatedCallback = OnCheatedCallback;
            m_OnPauseCallback = OnPauseCallback;
            m_OnFailureCallback = OnFailureCallback;
            m_OnEscrowBillCallback = OnEscrowBillCallback;
            m_OnBillStackedCallback = OnBillStackedCallback;
            // Bound to the callback method named OnBillTransferedToStackerCllback.
            m_OnBillTransferedToStackerback = OnBillTransferedToStackerCllback;
            m_OnBillReturnedCallback = OnBillReturnedCallback;
            m_OnValidatorErrorCallback = OnValidatorErrorCallback;
            m_OnBillDispensedCallback = OnBillDispensedCallback;
            m_OnBillDispensingCallback = OnBillDispensingCallback;
            m_OnFloatedCallback = OnFloatedCallback;
            m_OnFloatingCallback = OnFloatingCallback;
            m_OnEmptyingCallback = OnEmptyingCallback;
            m_OnEmptiedCallback = OnEmptiedCallback;
            m_OnSmartEmptyingCallback = OnSmartEmptyingCallback;
            m_OnSmartEmptiedCallback = OnSmartEmptiedCallback;
            m_OnHopperJammedCallback = OnHopperJammedCallback;
            m_OnIncompleteFloatCallback = OnIncompleteFloatCallback;
            // Bound to the callback method named OnIncompletePatoutCallback.
            m_OnIncompletePayoutCallback = OnIncompletePatoutCallback;
            m_OnNoteHeldInBezelCallback = OnNoteHeldInBezelCallback;
            m_OnNoteStoredCallback = OnNoteStoredCallback;
            m_OnJamRecoveryCallback = OnJamRecoveryCallback;
            m_OnErrorDuringPayoutCallback = OnErrorDuringPayoutCallback;
            m_OnNoteIntoStoreAtResetCallback = OnNoteIntoStoreAtResetCallback;
            m_OnNoteIntoStackerAtResetCallback = OnNoteIntoStackerAtResetCallback;
            m_OnNoteDispensedAtResetCallback = OnNoteDispensedAtResetCallback;
            m_OnPayoutHaltedCallback = OnPayoutHaltedCallback;
            m_OnResetedCallback = OnResetedCallback;
            m_OnVlaidatorBlockedCallback = OnVlaidatorBlockedCallback;
        }

        /// <summary>
        /// Device commands that every driver must implement; this base never calls them itself.
        /// </summary>
        public abstract void StackBill();
        public abstract void ReturnBill();

        public abstract string PartNumber { get; }
        public abstract string SerialNumber { get; }
        public abstract byte[] AssetNumber { get; }

        /// <summary>
        /// Every state-derived property (IsBusy, IsReceivingMoney, IsDisabled, InHoldingState)
        /// reads this abstract getter, so its cost is paid on each of those reads.
        /// </summary>
        public abstract ValidatorState CurrentState { get; }

        public abstract int MaxBillIndex { get; }

        public abstract bool IsOpen { get; }

        public abstract Validators ValidatorType { get; }
        /// <summary>
        /// For example, a CurrentState of Stacking is in ReceivingStates, so IsBusy is true. A
        /// CurrentState of Idling is neither receiving nor holding, so IsBusy is false.
        /// </summary>
        public bool IsBusy
        {
            get { return IsReceivingMoney || InHoldingState; }
        }

        public bool IsReceivingMoney
        {
            // Looks the state up in the static ReceivingStates set. Holding appears in that set
            // too, so a holding device also counts as receiving money.
            get { return ReceivingStates.Contains(CurrentState); }
        }

        public bool IsDisabled
        {
            get { return CurrentState == ValidatorState.Disabled; }
        }

        /// <summary>
        /// Empty by default; drivers with extra configuration override this property.
        /// </summary>
        public virtual string ExtraParams
        {
            get { return string.Empty; }
        }

        #region IValidator methods

        public abstract string PortName { get; set; }

        /// <summary>
        /// Formats the part number followed by the port name in parentheses, for example "ABC
        /// (COM3)". Both values come from abstract getters that may throw; in that case the
        /// exception is logged and an empty string is returned.
        /// </summary>
        public virtual string DispalayInfo
        {
            get
            {
                try
                {
                    return $"{PartNumber} ({PortName})";
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, ex.Message);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// ReInitialization and UnlockValidator call Open right after Close, so a driver's Open
        /// must work on the fresh SerialPort that ClosePort leaves behind.
        /// </summary>
        public abstract void Open();
        public abstract void Reset();

        public abstract void Disable();
        public abstract void Enable(bool bEscrow);

        public abstract void HoldBill();
        public abstract bool IsBillSupported(int index);
        public abstract BillInfo GetBillInfo(int index);
        public abstract BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency);
        public abstract string GetRejectCodeDescr(ValidatorRejectCode code);
        public abstract string GetFailureCodeDescr(ValidatorFailureCode code);

        public abstract int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency);
        public abstract ValidatorCurrency GetCurrency(char[] countryCode);

        /// <summary>
        /// The driver reports the polled state and a data byte back through the ref parameters.
        /// </summary>
        public abstract void Poll(ref ValidatorState validatorState, ref byte data);
        public abstract void Detect();
        public abstract bool Identify();
        public abstract void InitializeBillTable();
        public abstract void UpdateBillTable();

        /// <summary>
        /// Does nothing in the base, so all three ref arguments come back exactly as the caller
        /// passed them unless a driver overrides this overload.
        /// </summary>
        public virtual void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states)
        {
        }

        public virtual string GetDatasetVersion()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns None in the base regardless of _mValidatorBNFState; HasBNF below reads the field
        /// directly instead.
        /// </summary>
        public virtual ValidatorBNFState BNFState
        {
            get { return ValidatorBNFState.None; }
        }

        public virtual bool HasBNF
        {
            get { return _mValidatorBNFState == ValidatorBNFState.BNF; }
        }

        /// <summary>
        /// False together with zero channels marks a driver without payout support; payout-capable
        /// drivers override both.
        /// </summary>
        public virtual bool IsPayout
        {
            get { return false; }
        }

        public virtual int PayoutChannels
        {
            get { return 0; }
        }

        public virtual bool InHoldingState
        {
            get
            {
                // A state equal to Holding always counts. A raw state value of 128 also counts,
                // but only when ValidatorType is ValidatorBC.
                return CurrentState == ValidatorState.Holding || (ValidatorType == Validators.ValidatorBC && (int)CurrentState == 128);
            }
        }

        /// <summary>
        /// Both payout toggles return false in the base without touching the device.
        /// </summary>
        public virtual bool EnablePayout()
        {
            return false;
        }

        public virtual bool DisablePayout()
        {
            return false;
        }

        /// <summary>
        /// The display and bezel members below do nothing in the base, and their arguments are
        /// ignored.
        /// </summary>
        public virtual void DisplayOn()
        {
            // NOTE: not supported by all validators
        }

        public virtual void DisplayOff()
        {
            // NOTE: not supported by all validators
        }

        public virtual void ConfigureBezel(byte red, byte green, byte blue, bool set = false)
        {
            // NOTE: not supported by all validators
        }

        /// <summary>
        /// Returns -1 in the base regardless of denom and currency.
        /// </summary>
        public virtual int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            // NOTE: not supported by all validators
            return -1;
        }

        public virtual void SetRouting(int denom, bool set, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            // NOTE: not supported by all validators
        }

        public virtual bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            // NOTE: not supported by all validators
            return false;
        }

        /// <summary>
        /// In the base, this method and the three methods after it send nothing to the device. They
        /// set errorCode to GeneralError and return false, so callers must check the return value
        /// before assuming any notes moved.
        /// </summary>
        public virtual bool PayoutAmount(int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            errorCode = PayoutAmountErrorCode.GeneralError;
            return false;
        }

        public virtual bool PayoutByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            errorCode = PayoutAmountErrorCode.GeneralError;
            return false;
        }

        /// <summary>
        /// minPayout, like the other arguments, is ignored in the base.
        /// </summary>
        public virtual bool FloatAmount(int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            errorCode = PayoutAmountErrorCode.GeneralError;
            return false;
        }

        public virtual bool FloatByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.BYN)
        {
            errorCode = PayoutAmountErrorCode.GeneralError;
            return false;
        }

        /// <summary>
        /// Builds a new empty dictionary on each call, so a caller may modify the result without
        /// affecting other callers.
        /// </summary>
        public virtual Dictionary<int, int> GetAllLevelsNote()
        {
            return new Dictionary<int, int>();
        }

        public virtual bool EmptyAll()
        {
            return false;
        }

        public virtual bool SmartEmpty()
        {
            return false;
        }

        public virtual bool HaltPayout()
        {
            return false;
        }

        /// <summary>
        /// Also returns a new empty list on each call.
        /// </summary>
        public virtual List<BillsInfo> CashboxPayoutOperationData()
        {
            return new List<BillsInfo>();
        }
        #endregion

        #region Events

        /// <summary>
        /// All events are raised only through the matching virtual OnX methods below, either
        /// directly or through the posted callbacks.
        /// </summary>
        public event EventHandler<PowerUpEventArgs> PowerUp;
        public event EventHandler Initializing;
        public event EventHandler Idling;
        public event EventHandler AcceptingBill;
        public event EventHandler StackingBill;
        public event EventHandler ReturningBill;
        public event EventHandler HoldingBill;
        public event EventHandler Disabled;
        public event EventHandler<BusyEventArgs> Busy;
        public event EventHandler<RejectingBillEventArgs> RejectingBill;
        public event EventHandler CassetteFull;
        public event EventHandler CassetteRemoved;
        public event EventHandler<BillJammedEventArgs> BillJammed;
        public event EventHandler Cheated;
        public event EventHandler Pause;
        public event EventHandler<FailureEventArgs> Failure;
        public event EventHandler<EscrowBillEventArgs> EscrowBill;
        public event EventHandler<BillStackedEventArgs> BillStacked;
        public event EventHandler<BillTransferedToStackerEventArgs> BillTransferedToStacker;
        public event EventHandler BillReturned;
        public event EventHandler<ValidatorErrorEventArgs> ValidatorError;
        public event EventHandler<DispensingBillEventArgs> BillDispensed;
        public event EventHandler<DispensingBillEventArgs> BillDispensing;
        public event EventHandler<DispensingBillEventArgs> Floated;
        public event EventHandler<DispensingBillEventArgs> Floating;
        public event EventHandler Emptying;
        public event EventHandler Emptied;
        public event EventHandler<DispensingBillEventArgs> SmartEmptying;
        public event EventHandler<DispensingBillEventArgs> SmartEmptied;
        public event EventHandler<DispensingBillEventArgs> HopperJammed;
        public event EventHandler<IncompleteEventArgs> IncompleteFloat;
        public event EventHandler<IncompleteEventArgs> IncompletePayout;
        public event EventHandler<NoteHeldInBezelEventArgs> NoteHeldInBezel;
        public event EventHandler NoteStored;
        public event EventHandler JamRecovery;
        public event EventHandler<ErrorDuringPayoutEventArgs> ErrorDuringPayout;
        public event EventHandler<DispensingBillEventArgs> NoteIntoStoreAtReset;
        public event EventHandler<DispensingBillEventArgs> NoteIntoStackerAtReset;
        public event EventHandler<DispensingBillEventArgs> NoteDispensedAtReset;
        public event EventHandler<DispensingBillEventArgs> PayoutHalted;
        /// <summary>
        /// Its arguments carry the BlockedState value read at the moment the event is raised.
        /// </summary>
        public event EventHandler<VlaidatorBlockedEventArgs> VlaidatorBlocked;
        /// <summary>
        /// Raised by OnReseted.
        /// </summary>
        public event EventHandler OnResetedEvent;
        #endregion

        #region OnEvent methods

        /// <summary>
        /// Every OnX method uses a null-conditional invoke, so nothing happens when there are no
        /// subscribers. Handlers run on the calling thread, which is the synchronization context's
        /// thread when the call arrives through a posted callback, and any exception a handler
        /// throws propagates back to that caller.
        /// </summary>
        public virtual void OnPowerUp(PowerUpEventArgs e)
        {
            PowerUp?.Invoke(this, e);
        }

        public virtual void OnInitializing()
        {
            Initializing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnIdling()
        {
            Idling?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnAcceptingBill()
        {
            AcceptingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnStackingBill()
        {
            StackingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnReturningBill()
        {
            ReturningBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnHoldingBill()
        {
            HoldingBill?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnDisabled()
        {
            Disabled?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnBusy(BusyEventArgs e)
        {
            Busy?.Invoke(this, e);
        }

        public virtual void OnRejectingBill(RejectingBillEventArgs e)
        {
            RejectingBill?.Invoke(this, e);
        }

        public virtual void OnCassetteFull()
        {
            CassetteFull?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnCassetteRemoved()
        {
            CassetteRemoved?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnBillJammed(BillJammedEventArgs e)
        {
            BillJammed?.Invoke(this, e);
        }

        public virtual void OnCheated()
        {
            Cheated?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnPause()
        {
            Pause?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnFailure(FailureEventArgs e)
        {
            Failure?.Invoke(this, e);
        }

        public virtual void OnEscrowBill(EscrowBillEventArgs e)
        {
            EscrowBill?.Invoke(this, e);
        }

        public virtual void OnBillStacked(BillStackedEventArgs e)
        {
            BillStacked?.Invoke(this, e);
        }

        public virtual void OnBillTransferedToStacker(BillTransferedToStackerEventArgs e)
        {
            BillTransferedToStacker?.Invoke(this, e);
        }

        public virtual void OnBillReturned()
        {
            BillReturned?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnValidatorError(ValidatorErrorEventArgs e)
        {
            ValidatorError?.Invoke(this, e);
        }

        public virtual void OnBillDispensed(DispensingBillEventArgs e)
        {
            BillDispensed?.Invoke(this, e);
        }

        public virtual void OnBillDispensing(DispensingBillEventArgs e)
        {
            BillDispensing?.Invoke(this, e);
        }

        public virtual void OnFloating(DispensingBillEventArgs e)
        {
            Floating?.Invoke(this, e);
        }

        public virtual void OnFloated(DispensingBillEventArgs e)
        {
            Floated?.Invoke(this, e);
        }

        public virtual void OnEmptying()
        {
            Emptying?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnEmptied()
        {
            Emptied?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnSmartEmptying(DispensingBillEventArgs e)
        {
            SmartEmptying?.Invoke(this, e);
        }

        public virtual void OnSmartEmptied(DispensingBillEventArgs e)
        {
            SmartEmptied?.Invoke(this, e);
        }

        public virtual void OnHopperJammed(DispensingBillEventArgs e)
        {
            HopperJammed?.Invoke(this, e);
        }

        public virtual void OnIncompleteFloat(IncompleteEventArgs e)
        {
            IncompleteFloat?.Invoke(this, e);
        }

        public virtual void OnIncompletePayout(IncompleteEventArgs e)
        {
            IncompletePayout?.Invoke(this, e);
        }

        public virtual void OnNoteHeldInBezel(NoteHeldInBezelEventArgs e)
        {
            NoteHeldInBezel?.Invoke(this, e);
        }

        public virtual void OnNoteStored()
        {
            NoteStored?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnJamRecovery()
        {
            JamRecovery?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnErrorDuringPayout(ErrorDuringPayoutEventArgs e)
        {
            ErrorDuringPayout?.Invoke(this, e);
        }

        public virtual void OnNoteIntoStoreAtReset(DispensingBillEventArgs e)
        {
            NoteIntoStoreAtReset?.Invoke(this, e);
        }

        public virtual void OnNoteIntoStackerAtReset(DispensingBillEventArgs e)
        {
            NoteIntoStackerAtReset?.Invoke(this, e);
        }

        public virtual void OnNoteDispensedAtReset(DispensingBillEventArgs e)
        {
            NoteDispensedAtReset?.Invoke(this, e);
        }

        public virtual void OnPayoutHalted(DispensingBillEventArgs e)
        {
            PayoutHalted?.Invoke(this, e);
        }

        public virtual void OnReseted()
        {
            OnResetedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads BlockedState when it runs, not when the event was requested. After an asynchronous
        /// post, the arguments therefore carry the value current when the callback executes, which
        /// may be newer than the change that triggered it.
        /// </summary>
        public virtual void OnVlaidatorBlocked()
        {
            VlaidatorBlocked?.Invoke(this, new VlaidatorBlockedEventArgs(BlockedState));
        }
        #endregion

        #region CallBack methods
        /// <summary>
        /// Each callback casts the posted object to the expected EventArgs type. A wrong type
        /// throws InvalidCastException on the context's thread, and a null argument is passed
        /// through as null.
        /// </summary>
        public void OnPowerUpCallback(object arg)
        {
            OnPowerUp((PowerUpEventArgs)arg);
        }

        /// <summary>
        /// Callbacks for parameterless events ignore arg entirely.
        /// </summary>
        public void OnInitializingCallback(object arg)
        {
            OnInitializing();
        }

        public void OnIdlingCallback(object arg)
        {
            OnIdling();
        }

        public void OnAcceptingBillCallback(object arg)
        {
            OnAcceptingBill();
        }

        public void OnStackingBillCallback(object arg)
        {
            OnStackingBill();
        }

        public void OnReturningBillCallback(object arg)
        {
            OnReturningBill();
        }

        public void OnHoldingBillCallback(object arg)
        {
            OnHoldingBill();
        }

        public void OnDisabledCallback(object arg)
        {
            OnDisabled();
        }

        public void OnBusyCallback(object arg)
        {
            OnBusy((BusyEventArgs)arg);
        }

        public void OnRejectingBillCallback(object arg)
        {
            OnRejectingBill((RejectingBillEventArgs)arg);
        }

        public void OnCassetteFullCallback(object arg)
        {
            OnCassetteFull();
        }

        public void OnCassetteRemovedCallback(object arg)
        {
            OnCassetteRemoved();
        }

        public void OnBillJammedCallback(object arg)
        {
            OnBillJammed((BillJammedEventArgs)arg);
        }

        public void OnCheatedCallback(object arg)
        {
            OnCheated();
        }

        public void OnPauseCallback(object arg)
        {
            OnPause();
        }

        public void OnFailureCallback(object arg)
        {
            OnFailure((FailureEventArgs)arg);
        }

        public void OnEscrowBillCallback(object arg)
        {
            OnEscrowBill((EscrowBillEventArgs)arg);
        }

        public void OnBillStackedCallback(object arg)
        {
            OnBillStacked((BillStackedEventArgs)arg);
        }

        /// <summary>
        /// Bound in the constructor to m_OnBillTransferedToStackerback.
        /// </summary>
        public void OnBillTransferedToStackerCllback(object arg)
        {
            OnBillTransferedToStacker((BillTransferedToStackerEventArgs)arg);
        }

        public void OnBillReturnedCallback(object arg)
        {
            OnBillReturned();
        }

        public void OnValidatorErrorCallback(object arg)
        {
            OnValidatorError((ValidatorErrorEventArgs)arg);
        }

        public void OnBillDispensedCallback(object arg)
        {
            OnBillDispensed((DispensingBillEventArgs)arg);
        }

        public void OnBillDispensingCallback(object arg)
        {
            OnBillDispensing((DispensingBillEventArgs)arg);
        }

        public void OnFloatedCallback(object arg)
        {
            OnFloated((DispensingBillEventArgs)arg);
        }

        public void OnFloatingCallback(object arg)
        {
            OnFloating((DispensingBillEventArgs)arg);
        }

        public void OnEmptyingCallback(object arg)
        {
            OnEmptying();
        }

        public void OnEmptiedCallback(object arg)
        {
            OnEmptied();
        }

        public void OnSmartEmptyingCallback(object arg)
        {
            OnSmartEmptying((DispensingBillEventArgs)arg);
        }

        public void OnSmartEmptiedCallback(object arg)
        {
            OnSmartEmptied((DispensingBillEventArgs)arg);
        }

        public void OnHopperJammedCallback(object arg)
        {
            OnHopperJammed((DispensingBillEventArgs)arg);
        }

        public void OnIncompleteFloatCallback(object arg)
        {
            OnIncompleteFloat((IncompleteEventArgs)arg);
        }

        /// <summary>
        /// Bound in the constructor to m_OnIncompletePayoutCallback and raises IncompletePayout.
        /// </summary>
        public void OnIncompletePatoutCallback(object arg)
        {
            OnIncompletePayout((IncompleteEventArgs)arg);
        }

        public void OnNoteHeldInBezelCallback(object arg)
        {
            OnNoteHeldInBezel((NoteHeldInBezelEventArgs)arg);
        }

        public void OnNoteStoredCallback(object arg)
        {
            OnNoteStored();
        }

        public void OnJamRecoveryCallback(object arg)
        {
            OnJamRecovery();
        }

        public void OnErrorDuringPayoutCallback(object arg)
        {
            OnErrorDuringPayout((ErrorDuringPayoutEventArgs)arg);
        }

        public void OnNoteIntoStoreAtResetCallback(object arg)
        {
            OnNoteIntoStoreAtReset((DispensingBillEventArgs)arg);
        }

        public void OnNoteIntoStackerAtResetCallback(object arg)
        {
            OnNoteIntoStackerAtReset((DispensingBillEventArgs)arg);
        }

        public void OnNoteDispensedAtResetCallback(object arg)
        {
            OnNoteDispensedAtReset((DispensingBillEventArgs)arg);
        }

        public void OnPayoutHaltedCallback(object arg)
        {
            OnPayoutHalted((DispensingBillEventArgs)arg);
        }

        public void OnResetedCallback(object arg)
        {
            OnReseted();
        }

        public void OnVlaidatorBlockedCallback(object arg)
        {
            OnVlaidatorBlocked();
        }
        #endregion

        #region Close methods
        /// <summary>
        /// Goes through DisposeInternal but, unlike Dispose, keeps the synchronization context, so
        /// the driver can be opened again afterwards.
        /// </summary>
        public virtual void Close()
        {
            DisposeInternal();
        }

        /// <summary>
        /// Does nothing while IsOpen is false. After a disconnect, the field is replaced with a new
        /// unopened SerialPort, so the next Open works on a fresh object. Any exception is rethrown
        /// as a ValidatorException with PortError and the original message.
        /// </summary>
        public void ClosePort()
        {
            try
            {
                lock (m_ComPort)
                {
                    if (IsOpen)
                    {
                        SerialPortFixer.SafeDisconnect(m_ComPort);
                        m_ComPort = new SerialPort();
                    }
                }
            }
            catch (Exception e)
            {
                throw new ValidatorException(ValidatorStatusCode.PortError, e.Message);
            }
        }

        /// <summary>
        /// Runs Close then Open. Any exception from either step is logged, and the method returns
        /// false instead of throwing.
        /// </summary>
        public virtual bool ReInitialization()
        {
            try
            {
                Close();
                Open();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                return false;
            }
        }

        #endregion
        #region Блокировка валидатора при ошибке

        #region Свойства для блокировки валидатора

        /// <summary>
        /// True only when blocking is enabled in settings and the stored state is one of the
        /// blocking states. For example, a stored Jammed with the setting on gives true; the same
        /// stored Jammed with the setting off gives false, and the stored value itself stays
        /// unchanged.
        /// </summary>
        public bool IsBlocked
        {
            get
            {
                if (BlockValidatorOnError)
                {
                    if (BlockedState.HasValue)
                    {
                        return BlockValidatorOnStates.Contains(BlockedState.Value);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Falls back to false when settings or ValidatorSettings could not be resolved.
        /// </summary>
        public virtual bool BlockValidatorOnError
        {
            get { return ValidatorSettings?.BlockValidatorOnError ?? false; }
        }

        /// <summary>
        /// Null here means nothing is cached, so while no state is blocked, every BlockedState read
        /// goes back to storage.
        /// </summary>
        private ValidatorState? _blockedStateCache = null;

        public ValidatorState? BlockedState
        {
            get
            {
                if (!_blockedStateCache.HasValue)
                {
                    // Loads the persisted value on first read after startup, so a block survives a
                    // restart.
                    _blockedStateCache = StorageData.Value<ValidatorState>(nameof(BlockedState));
                }
                return _blockedStateCache;
            }
            set
            {
                // Compares against the cache, not against storage, so assigning the current value
                // again writes nothing and raises no event.
                if (value != _blockedStateCache)
                {
                    _blockedStateCache = value;

                    if (value.HasValue)
                    {
                        // Setting a value stores it and removing one deletes the key; both
                        // branches save the storage immediately.
                        StorageData.SetValue(nameof(BlockedState), value.Value);
                        StorageManager.Save(false);
                    }
                    else
                    {
                        StorageData.RemoveValue(nameof(BlockedState));
                        StorageManager.Save(false);
                    }

                    // Raised for both blocking and clearing, so subscribers must read the event
                    // arguments to tell the two apart.
                    CallOnVlaidatorBlocked();
                }
            }
        }

        /// <summary>
        /// Only these three states make IsBlocked true.
        /// </summary>
        protected static readonly HashSet<ValidatorState> BlockValidatorOnStates = new HashSet<ValidatorState>()
        {
            ValidatorState.Jammed,
            ValidatorState.SoftError,
            ValidatorState.HardError,
        };

        /// <summary>
        /// Protected so that derived drivers can test a polled state against this set.
        /// </summary>
        protected static readonly HashSet<ValidatorState> UnlockValidatorOnStates = new HashSet<ValidatorState>()
        {
            ValidatorState.PowerUp,
            ValidatorState.Idling,
            ValidatorState.Initializing,
        };

        /// <summary>
        /// Chooses the posted or the direct path with the same m_CallEventsAsync flag used
        /// elsewhere. The posted path passes null because OnVlaidatorBlocked reads BlockedState
        /// itself.
        /// </summary>
        protected void CallOnVlaidatorBlocked()
        {
            if (m_CallEventsAsync)
            {
                m_AsyncOperation.Post(m_OnVlaidatorBlockedCallback, null);
            }
            else
            {
                OnVlaidatorBlocked();
            }
        }

        /// <summary>
        /// Returns false without side effects when nothing is blocked. Otherwise it clears the
        /// block, which persists the change and raises the event, and then reopens the device
        /// unless it is running on the poll thread.
        /// </summary>
        public virtual bool UnlockValidator()
        {
            if (!BlockedState.HasValue)
            {
                Logger.Warning("UnlockValidator called while validator is not blocked");
                return false;
            }

            Logger.Warning($"Розблокування валідатора з станом: {BlockedState}");

            BlockedState = null;

            // Close joins the poll thread, so calling it from the poll thread would make that
            // thread wait on itself. In that case only the flag is cleared, and the port is left
            // as it is.
            if (Thread.CurrentThread != m_PollThread)
            {
                Close();
                // Waits 500 ms between closing and reopening the port.
                Thread.Sleep(500);
                Open();
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Holding is listed here, so IsBusy's InHoldingState check only adds the ValidatorBC
        /// special case on top of this set.
        /// </summary>
        private static readonly HashSet<ValidatorState> ReceivingStates = new HashSet<ValidatorState>()
        {
            ValidatorState.EscrowPosition,
            ValidatorState.Escrowed,
            ValidatorState.Accepting,
            ValidatorState.Holding,
            ValidatorState.HoldAcceptingAndStacking,
            ValidatorState.Stacking,
            ValidatorState.NoteStacking,
        };

        #endregion

        /// <summary>
        /// Returns at once when the port is not open, so calling it twice is harmless. Otherwise it
        /// stops the poll thread, closes and releases the port, and resets all per-session state.
        /// </summary>
        protected virtual void DisposeInternal()
        {
            if (!IsOpen)
            {
                return;
            }

            if (m_PollThread != null && m_PollThread.IsAlive)
            {
                // Signals the exit event, waits for the poll thread to finish, then resets the
                // event so a thread started after reopening does not see a stale signal.
                m_ExitEvent.Set();
                m_PollThread.Join();
                m_ExitEvent.Reset();
            }

            ClosePort();
            // Releases the port name through the shared SerialPortManager only after the port
            // itself has been closed.
            Utilities.SerialPortManager.ReleasePort(PortName);

            // Clears the bill map, returns the state to PowerUp and allocates fresh buffers with
            // the constructor's sizes, so a later Open starts from the same state as a new
            // instance.
            m_MapBillTab.Clear();
            _mValidatorCurState = ValidatorState.PowerUp;
            m_CmdBuf = new byte[m_MaxBufLen];
            m_RspBuf = new byte[m_MaxBufLen];
            m_PartNum = new byte[16];
            m_SerialNum = new byte[14];
            m_AssetNum = new byte[7];
        }

        #region IDisposable implementation

        /// <summary>
        /// Stops the device first and only then removes the synchronization context, so callbacks
        /// posted during shutdown still have a context to run on.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeInternal();
            DisposeSynchronizationContext();
        }
        protected void DisposeSynchronizationContext()
        {
            try
            {
                // SetSynchronizationContext affects only the calling thread's current context.
                SynchronizationContext.SetSynchronizationContext(null);

                // Exceptions are logged rather than thrown, so Dispose always returns normally.
                _synchronizationContext?.Dispose();
                _synchronizationContext = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }
        #endregion

        protected void CreateSyncContext()
        {
            if (_synchronizationContext == null)
            {
                // The null check means the constructor creates at most one context per instance.
                // The context is named after the runtime type, so each derived driver gets its own
                // name.
                _synchronizationContext = new SingleThreadSynchronizationContext(GetType().Name);
                SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }
        }
    }
}
