/*
 * Adapts an MPOST Acceptor to the BaseValidator contract, translating the acceptor's events,
 * device states and bill values into the kiosk's validator callbacks and enums. The constructor
 * attaches a private handler to every acceptor event, and most handlers only post a base-class
 * callback through m_AsyncOperation. Open finds or opens the serial port, reads the identity,
 * stacks any note left in escrow and then soft-resets the device. The no-argument OnInitializing
 * rebuilds the bill table from the acceptor. Escrowed and stacked notes are described by looking
 * up the acceptor's current bill in m_MapBillTab, whose keys start at 1, with 24 used as the
 * not-found index.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;

using MediatR;

using MPOST;

using Garvifen.Terminal.Devices.Validators.CashValidator;
using Serilog;
using ILogger = Serilog.ILogger;

using Galdelin.Kiosk.Utilities.Common.DI;
using Utilities;
using Validator = Galdelin.Kiosk.Interfaces.Exceptions.ValidatorException;
using ValidatorBNFState = Interfaces.CashValidator.Enums.ValidatorBNFState;

namespace Garvifen.Terminal.Devices.Validators.CashFlow
{
    using Validators = global::Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Several handlers call the acceptor's Raise...Event methods, which feed back into other
    /// handlers here, so changing one handler can alter a chain: cassette attached, jam cleared and
    /// pause cleared all re-raise connected, which reruns the connection checks in
    /// OnInitializing(object, EventArgs).
    /// </summary>
    public class CashFlowValidator : BaseValidator
    {
        #region Fields

        /// <summary>
        /// One acceptor for the object's lifetime; it is also the lock object for the bill-table
        /// lookups in IsBillSupported and GetBillInfo.
        /// </summary>
        private readonly Acceptor billAcceptor;

        /// <summary>
        /// Power-up mode passed to every Acceptor.Open call, both for a named port in Open and for
        /// each port tried by Detect.
        /// </summary>
        public PowerUp PupMode = MPOST.PowerUp.A;

        /// <summary>
        /// Written by Identify and returned by SerialNumber; it is empty when the device cannot
        /// report a serial number and null before the first Identify.
        /// </summary>
        public string _serialNumber;

        /// <summary>
        /// Backing field for the lazily resolved Mediator property.
        /// </summary>
        private IMediator _mediator;

        #endregion Fields

        /// <summary>
        /// The "-1" port name is the marker that makes Open run Detect instead of opening a named
        /// port.
        /// </summary>
        public CashFlowValidator()
        {
            m_PortName = "-1";
            m_PartNum = null;
            m_SerialNum = null;
            m_CallEventsAsync = true;

            billAcceptor = new Acceptor();
            ConnectedDelegate = OnInitializing;
            DisconnectedDelegate = OnDisabled;
            EscrowedDelegate = OnEscrowBill;
            StackedDelegate = OnBillStacked;
            ReturnedDelegate = OnBillReturned;
            RejectedDelegate = OnRejectingBill;
            PowerUpDelegate = OnPowerUp;
            CashBoxAttachedDelegate = OnCassetteAttached;
            CashBoxRemovedDelegate = OnCassetteRemoved;
            CheatedDelegate = OnCheated;
            JamDetectedDelegate = OnBillJammed;
            JamClearedDelegate = OnBillCleared;
            PauseDetectedDelegate = OnPause;
            PauseClearedDelegate = OnPauseCleared;
            OnFailureDelegate = OnFailure;
            OnStackerFullDelegate = OnStackerFull;

            // Handlers are attached before any Open, so events raised while Open or Detect runs
            // already reach this object.
            billAcceptor.OnConnected += ConnectedDelegate;
            billAcceptor.OnDisconnected += DisconnectedDelegate;
            billAcceptor.OnEscrow += EscrowedDelegate;
            billAcceptor.OnStacked += StackedDelegate;
            billAcceptor.OnReturned += ReturnedDelegate;
            billAcceptor.OnRejected += RejectedDelegate;
            billAcceptor.OnPowerUp += PowerUpDelegate;
            billAcceptor.OnCheated += CheatedDelegate;
            billAcceptor.OnCashBoxAttached += CashBoxAttachedDelegate;
            billAcceptor.OnCashBoxRemoved += CashBoxRemovedDelegate;
            billAcceptor.OnJamDetected += JamDetectedDelegate;
            billAcceptor.OnJamCleared += JamClearedDelegate;
            billAcceptor.OnPauseDetected += PauseDetectedDelegate;
            billAcceptor.OnPauseCleared += PauseClearedDelegate;
            billAcceptor.OnFailure += OnFailureDelegate;
            billAcceptor.OnStackerFull += OnStackerFullDelegate;

            // The no-response event is attached directly, without a stored delegate field, and is
            // reported as a validator error.
            billAcceptor.OnNoResponsed += BillAcceptorOnNoResponsed;
        }

        #region Properties

        /// <summary>
        /// Resolved from the dependency manager on first use and then cached; Open reaches the
        /// mediator only through this property.
        /// </summary>
        protected IMediator Mediator => _mediator ??= DependencyManager.Resolve<IMediator>();

        /// <summary>
        /// Joins the internal part number and SoftwareInfo, e.g. "CashFlow X AppPart P7/A1, VarPart
        /// V2".
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override string PartNumber => $"{PartNumberInternal} {SoftwareInfo}";

        /// <summary>
        /// The device type is appended only when the acceptor reports that capability; otherwise
        /// the text is "CashFlow " with a trailing space.
        /// </summary>
        protected string PartNumberInternal => $"CashFlow {(billAcceptor.CapDeviceType ? billAcceptor.DeviceType : string.Empty)}";

        /// <summary>
        /// Each part is read in its own try block, so a failure reading application data still
        /// leaves the variant part; a failure is logged and that part is left out. The part number
        /// is shown with a slash before the ID only when it is non-empty and differs: ID A1 with PN
        /// P7 gives "AppPart P7/A1, ", while a PN that is empty or equal to A1 gives "AppPart A1,
        /// ".
        /// </summary>
        private string SoftwareInfo
        {
            get
            {
                var str = string.Empty;

                try
                {
                    var appId = billAcceptor.ApplicationID;
                    var appPn = billAcceptor.ApplicationPN;
                    str += $"AppPart {(!(appId == appPn || string.IsNullOrEmpty(appPn)) ? appPn + "/" : string.Empty)}{appId}, ";
                }
                catch (Exception ex)
                {
                    log.Error(ex, ex.Message);
                }

                try
                {
                    var varId = billAcceptor.VariantID;
                    var varPn = billAcceptor.VariantPN;
                    str += $"VarPart {(!(varId == varPn || string.IsNullOrEmpty(varPn)) ? varPn + "/" : string.Empty)}{varId}";
                }
                catch (Exception ex)
                {
                    log.Error(ex, ex.Message);
                }

                return str;
            }
        }

        /// <summary>
        /// Returns the value cached by Identify rather than reading the device.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override string SerialNumber => _serialNumber;

        /// <summary>
        /// A new zero-filled 14-byte array on every call; no asset number is read from the device.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override byte[] AssetNumber => new byte[14];

        /// <summary>
        /// Empty unless the BNF state is known; for example, OK yields "BNF State:OK;".
        /// </summary>
        public override string ExtraParams
        {
            get
            {
                var extraParams = string.Empty;

                var validatorBNFState = BNFState;

                if (validatorBNFState != ValidatorBNFState.Unknown)
                {
                    extraParams += $"BNF State:{validatorBNFState};";
                }

                return extraParams;
            }
        }

        /// <summary>
        /// Two lines: the part number with the port, then the software info, with ". BNF State:x;"
        /// added when the state is known. Each access queries the device again through SoftwareInfo
        /// and BNFState.
        /// </summary>
        public override string DispalayInfo
        {
            get
            {
                var displayInfo = $"{PartNumberInternal} ({PortName})\n{SoftwareInfo}";

                var validatorBNFState = BNFState;

                if (validatorBNFState != ValidatorBNFState.Unknown)
                {
                    displayInfo += $". BNF State:{validatorBNFState};";
                }

                return displayInfo;
            }
        }

        /// <summary>
        /// Cash box checks take priority over the device state: a full box reports
        /// ValidatorCashFull even during escrow, and a missing box reports ValidatorCassetteOut.
        /// Any device state not listed in the switch leaves the result Unknown.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override ValidatorState CurrentState
        {
            get
            {
                var state = ValidatorState.Unknown;

                if (billAcceptor.CashBoxFull)
                {
                    return ValidatorState.ValidatorCashFull;
                }

                if (!billAcceptor.CashBoxAttached)
                {
                    return ValidatorState.ValidatorCassetteOut;
                }

                switch (billAcceptor.DeviceState)
                {
                    case State.Accepting:
                        state = ValidatorState.ValidatorAccepting;
                        break;

                    case State.Connecting:
                        state = ValidatorState.ValidatorInitializing;
                        break;

                    case State.Escrow:
                        state = ValidatorState.ValidatorEscrow;
                        break;

                    case State.Failed:
                        state = ValidatorState.ValidatorFailure;
                        break;

                    case State.Idling:
                        // Idling is split on whether acceptance is enabled, so after Disable the
                        // same device state reads as ValidatorDisabled.
                        state = billAcceptor.EnableAcceptance ? ValidatorState.ValidatorIdle : ValidatorState.ValidatorDisabled;
                        break;

                    case State.Rejected:
                        state = ValidatorState.ValidatorRejected;
                        break;

                    case State.Returned:
                        state = ValidatorState.ValidatorReturned;
                        break;

                    case State.Returning:
                        state = ValidatorState.ValidatorReturning;
                        break;

                    case State.Stacked:
                        state = ValidatorState.ValidatorStacked;
                        break;

                    case State.Stacking:
                        state = ValidatorState.ValidatorStacking;
                        break;

                    case State.Stalled:
                        state = ValidatorState.ValidatorStalled;
                        break;
                }

                return state;
            }

        }

        /// <summary>
        /// Each read stores its result in _mValidatorBNFState. If reading the status throws, the
        /// error is logged and the previously stored value is returned. A null status resets the
        /// stored value to Unknown.
        /// </summary>
        public override ValidatorBNFState BNFState
        {
            get
            {
                try
                {
                    var bnfStatus = billAcceptor?.BNFStatus;

                    if (bnfStatus is not null)
                        switch (bnfStatus.Value)
                        {
                            case MPOST.BNFStatus.Unknown:
                                _mValidatorBNFState = ValidatorBNFState.Unknown;
                                break;
                            case MPOST.BNFStatus.OK:
                                _mValidatorBNFState = ValidatorBNFState.OK;
                                break;
                            case MPOST.BNFStatus.NotAttached:
                                _mValidatorBNFState = ValidatorBNFState.NotAttached;
                                break;
                            case MPOST.BNFStatus.Error:
                                _mValidatorBNFState = ValidatorBNFState.Error;
                                break;
                            default:
                                _mValidatorBNFState = ValidatorBNFState.Unknown;
                                break;
                        }
                    else
                        _mValidatorBNFState = ValidatorBNFState.Unknown;
                }
                catch (Exception ex)
                {
                    log.Error(ex, ex.Message);
                }

                return _mValidatorBNFState;
            }
        }

        /// <summary>
        /// 23 is the highest index the lookups here accept, since they reject any index of 24 or
        /// more.
        /// </summary>
        public override int MaxBillIndex => 23;

        /// <summary>
        /// True only while the acceptor reports a connection; Open, Close and Detect all branch on
        /// it.
        /// </summary>
        public override bool IsOpen
        {
            get { return billAcceptor != null && billAcceptor.Connected; }
        }

        public override Validators ValidatorType => Validators.CashFlow;

        /// <summary>
        /// Setting "-1" makes the next Open run Detect; Detect itself resets the name to "-1", and
        /// Identify later replaces it with the acceptor's port.
        /// </summary>
        [System.ComponentModel.DefaultValue("-1")]
        public override string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }

        #endregion Properties

        #region Event Handling

        /// <summary>
        /// Forwards the power-up with both PowerUpEventArgs flags set to false.
        /// </summary>
        private void OnPowerUp(object sender, EventArgs e)
        {
            var poupEvent = new PowerUpEventArgs(false, false);
            m_AsyncOperation.Post(m_OnPowerUpCallback, poupEvent);
        }

        /// <summary>
        /// Runs on the acceptor's connected event, including the re-raises from the
        /// cassette-attached, jam-cleared and pause-cleared handlers. It applies the configured
        /// secure mode and then branches. Without a cash box it raises cash box removed. With a
        /// full box it calls OnCassetteFull and stops without posting initializing. Otherwise it
        /// posts initializing and raises the acceptor's disconnected event, whose subscriber here
        /// is OnDisabled.
        /// </summary>
        private void OnInitializing(object sender, EventArgs e)
        {
            var settings = Settings;
            billAcceptor.EnableSecureMode(settings.ValidatorSettings.SecureMode);

            if (billAcceptor.CashBoxAttached)
            {
                if (billAcceptor.CashBoxFull)
                {
                    OnCassetteFull();
                    return;
                }
                m_AsyncOperation.Post(m_OnInitializingCallback, null);

                billAcceptor.RaiseDisconnectedEvent();
            }
            else
            {
                billAcceptor.RaiseCashBoxRemovedEvent();
            }
        }

        /// <summary>
        /// Fills the bill table from the acceptor before base.OnInitializing is called;
        /// UpdateBillTable adds nothing to it.
        /// </summary>
        public override void OnInitializing()
        {
            InitializeBillTable();
            UpdateBillTable();
            base.OnInitializing();
        }

        public void OnIdling(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnIdlingCallback, null);
        }

        public void OnAcceptingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
        }

        public void OnReturningBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnReturningBillCallback, null);
        }

        public void OnHoldingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnHoldingBillCallback, null);
        }

        private void OnDisabled(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnDisabledCallback, null);
        }

        /// <summary>
        /// A full cash box is reported through OnCassetteFull before the base disable handling, so
        /// it is reported again on every disable.
        /// </summary>
        public override void OnDisabled()
        {
            if (billAcceptor.CashBoxFull)
            {
                OnCassetteFull();
            }

            base.OnDisabled();
        }

        public void OnBusy(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnBusyCallback, null);
        }

        /// <summary>
        /// Every rejection is reported as OperationError, whatever the device's reason. The
        /// returned event raised next is handled by OnBillReturned, which posts the returned and
        /// idling callbacks.
        /// </summary>
        private void OnRejectingBill(object sender, EventArgs e)
        {
            var rejectingBillEvent = new RejectingBillEventArgs(ValidatorRejectCode.OperationError);
            m_AsyncOperation.Post(m_OnRejectingBillCallback, rejectingBillEvent);

            billAcceptor.RaiseReturnedEvent();
        }

        public void OnCassetteFull(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
        }

        private void OnCassetteRemoved(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCassetteRemovedCallback, null);
        }

        /// <summary>
        /// Reattaching the cash box posts no callback of its own; it reruns the connection checks
        /// by raising connected.
        /// </summary>
        private void OnCassetteAttached(object sender, EventArgs e)
        {
            billAcceptor.RaiseConnectedEvent();
        }

        private void OnBillJammed(object sender, EventArgs e)
        {
            var jammedEvent = new BillJammedEventArgs(true, false);
            m_AsyncOperation.Post(m_OnBillJammedCallback, jammedEvent);
        }

        /// <summary>
        /// A cleared jam goes back through the connected handler, which checks the cash box again
        /// before any initializing callback.
        /// </summary>
        private void OnBillCleared(object sender, EventArgs e)
        {
            billAcceptor.RaiseConnectedEvent();
        }

        private void OnCheated(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCheatedCallback, null);
        }

        private void OnPause(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnPauseCallback, null);
        }

        /// <summary>
        /// As with a cleared jam, leaving pause reruns the connected handler.
        /// </summary>
        private void OnPauseCleared(object sender, EventArgs e)
        {
            billAcceptor.RaiseConnectedEvent();
        }

        /// <summary>
        /// Idling is posted right after returned, so listeners see the validator ready again after
        /// every returned note, including those raised from OnRejectingBill.
        /// </summary>
        private void OnBillReturned(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnBillReturnedCallback, null);
            m_AsyncOperation.Post(m_OnIdlingCallback, null);
        }

        /// <summary>
        /// Denomination and currency come from BillInfo, which reads the acceptor's current bill
        /// when this handler runs; when that bill is null or has value 0, the event carries the
        /// fields of an empty BillInfo.
        /// </summary>
        private void OnBillStacked(object sender, EventArgs e)
        {
            var stackedEvent = new BillStackedEventArgs(BillInfo.UlDenomination, BillInfo.ValidatorCurrency, BillType.Banknotes, false);
            m_AsyncOperation.Post(m_OnBillStackedCallback, stackedEvent);
        }

        /// <summary>
        /// With room in the cash box, accepting is posted before escrow, so listeners get them in
        /// that order. With a full box the note is not offered: cassette full is posted and the
        /// note is returned. A bill whose value and currency match no table entry makes BillInfo
        /// throw InvalidBill from this handler.
        /// </summary>
        private void OnEscrowBill(object sender, EventArgs e)
        {
            if (!billAcceptor.CashBoxFull)
            {
                m_AsyncOperation.Post(m_OnAcceptingBillCallback, null);
                var escrowEvent = new EscrowBillEventArgs(BillInfo.UlDenomination, BillInfo.ValidatorCurrency);
                m_AsyncOperation.Post(m_OnEscrowBillCallback, escrowEvent);
            }
            else
            {
                m_AsyncOperation.Post(m_OnCassetteFullCallback, null);
                billAcceptor.EscrowReturn();
            }
        }

        public void OnStackingBill(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnStackingBillCallback, null);
        }

        public void OnFailure(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnFailureCallback, null);
        }

        /// <summary>
        /// Unlike the other handlers, this one passes the acceptor's event arguments on to the
        /// cassette-full callback.
        /// </summary>
        public void OnStackerFull(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnCassetteFullCallback, e);
        }

        /// <summary>
        /// Posts a new ValidatorErrorEventArgs each time the acceptor reports no response.
        /// </summary>
        public void BillAcceptorOnNoResponsed(object sender, EventArgs e)
        {
            m_AsyncOperation.Post(m_OnValidatorErrorCallback, new ValidatorErrorEventArgs());
        }

        #endregion Event Handling

        #region Methods

        /// <summary>
        /// The order matters. The port must be open before Identify reads the port name and serial,
        /// a note found in escrow is stacked before the soft reset, and the reset runs on every
        /// successful open. Calling Open while already open does nothing.
        /// </summary>
        public override void Open()
        {
            if (IsOpen)
            {
                return;
            }

            if (PortName == @"-1")
            {
                // Detect throws by itself when no port answers; on success it leaves the found
                // port open and reserved.
                Detect();
            }
            else
            {
                billAcceptor.Open(PortName, PupMode);
            }

            // Catches a named port that opened but did not connect.
            if (!IsOpen)
            {
                throw new Validator(ValidatorStatusCode.PortIsNotAvaliable);
            }

            // Identify the validator
            Identify();

            // Если на датчике обнаружена купюра, то посылаем сигнал на деактивацию датчика и затягивание купюры в стекер.
            if (State.Escrow == billAcceptor.DeviceState)
            {
                log.Information(@"Обнаружена купюра в купюроприемнике, посылаем сигнал на укладывание в стекер.");
                try
                {
                    // A null mediator skips the whole call. WaitTask blocks until the send
                    // finishes, and any failure is logged, so the stacking below happens either
                    // way.
                    Mediator?.Send(new AddEventLog(EventSource.ClientSoft, EventCode.ValidatorEscrow))
                        .WaitTask();
                }
                catch (Exception e)
                {
                    log.Error(e, @"Помилка при додаванні події ValidatorEscrow.");
                }

                StackBill();
            }

            // Reached after every successful open, including right after the escrow stack.
            billAcceptor.SoftReset();
        }

        /// <summary>
        /// Acts only while connected, and the one-second sleep after closing blocks the calling
        /// thread. The serial port stays reserved; only DisposeInternal releases it.
        /// </summary>
        public override void Close()
        {
            if (IsOpen)
            {
                billAcceptor.Close();
                Thread.Sleep(1000);
            }
        }

        public override void Reset()
        {
            billAcceptor.SoftReset();
        }

        /// <summary>
        /// Posts the disabled callback only when acceptance actually goes from on to off, so
        /// repeated calls post nothing.
        /// </summary>
        public override void Disable()
        {
            if (billAcceptor.EnableAcceptance)
            {
                billAcceptor.EnableAcceptance = false;
                m_AsyncOperation.Post(m_OnDisabledCallback, null);
            }
        }

        /// <summary>
        /// The parameter is written straight to EnableAcceptance: true turns acceptance on and
        /// posts idling, false turns it off without posting disabled, and an unchanged value posts
        /// nothing.
        /// </summary>
        public override void Enable(bool bEscrow)
        {
            if (billAcceptor.EnableAcceptance != bEscrow)
            {
                billAcceptor.EnableAcceptance = bEscrow;
                if (billAcceptor.EnableAcceptance)
                {
                    m_AsyncOperation.Post(m_OnIdlingCallback, null);
                }
            }
        }

        public override void StackBill()
        {
            billAcceptor.EscrowStack();
        }

        public override void ReturnBill()
        {
            billAcceptor.EscrowReturn();
        }

        public override void HoldBill()
        {
            /*
            This method is not implemented because "The MP-30 Acceptor is not able to hold banknotes.
             * It is only able to stack against the push plate located at the back of stacker."
             * So there is no need to implement it - I think.
             *
             * Выдержка из документации MP-30:
             * The MP-30 Acceptor is not able to hold banknotes.
             * It is only able to stack against the push plate located at the back of stacker.
             */
        }

        /// <summary>
        /// Locked on the acceptor like the other table reads. An index is supported only when it is
        /// below 24 and present in the table; the keys start at 1, so 0 is never supported after
        /// InitializeBillTable.
        /// </summary>
        public override bool IsBillSupported(int index)
        {
            lock (billAcceptor)
            {
                var isBillSupported = false;
                if ((index < 24) && (m_MapBillTab.ContainsKey(index)))
                {
                    isBillSupported = true;
                }

                return isBillSupported;
            }
        }

        /// <summary>
        /// An index of 24 or more and a missing key both throw InvalidBill, so the not-found value
        /// 24 from GetBillIndex always ends in this exception.
        /// </summary>
        public override BillInfo GetBillInfo(int index)
        {
            lock (billAcceptor)
            {
                if (index >= 24)
                {
                    throw new Validator(ValidatorStatusCode.InvalidBill);
                }
                if (!m_MapBillTab.ContainsKey(index))
                {
                    throw new Validator(ValidatorStatusCode.InvalidBill);
                }
                m_MapBillTab.TryGetValue(index, out var billInfo);

                return billInfo;
            }
        }

        /// <summary>
        /// Looks up the acceptor's current bill by value and mapped currency; a null bill or value
        /// 0 gives an empty BillInfo without touching the table.
        /// </summary>
        public BillInfo BillInfo
        {
            get
            {
                var escrowBill = billAcceptor.Bill;

                if (escrowBill != null && escrowBill.Value != 0)
                {
                    return GetBillInfo((ulong)escrowBill.Value, GetCurrency(escrowBill.Country));
                }

                return new BillInfo();
            }
        }

        /// <summary>
        /// The lock is taken again inside GetBillInfo(int); C# locks are reentrant on the same
        /// thread, so the nesting does not block. Example: with entries 1 = 20 Grn and 2 = 50 Euro,
        /// (50, Euro) finds index 2 and returns that entry, while (100, Euro) gets 24 and throws
        /// InvalidBill.
        /// </summary>
        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            lock (billAcceptor)
            {
                BillInfo billInfo = null;
                var index = GetBillIndex(ulDenom, validatorCurrency);
                billInfo = GetBillInfo(index);

                return billInfo;
            }
        }

        /// <summary>
        /// Fixed English text for each reject code; any other code falls through to "Unknown
        /// error".
        /// </summary>
        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            switch (code)
            {
                case ValidatorRejectCode.InsertError:
                    return "Insertion error";

                case ValidatorRejectCode.DielectricError:
                    return "Dielectric error";

                case ValidatorRejectCode.PreviousBillInHead:
                    return "Previously inserted bill remains in head";

                case ValidatorRejectCode.CompensationError:
                    return "Compensation error/multiplying factor error";

                case ValidatorRejectCode.BillTransportError:
                    return "Bill transport error";

                case ValidatorRejectCode.IdentificationError:
                    return "Identification error";

                case ValidatorRejectCode.VerificationError:
                    return "Verification error";

                case ValidatorRejectCode.OpticError:
                    return "Optic Sensor error";

                case ValidatorRejectCode.InhibitedDenominationError:
                    return "Return by \"inhibit denomination\" error";

                case ValidatorRejectCode.CapacityError:
                    return "Capacitance error";

                case ValidatorRejectCode.OperationError:
                    return "Operation error";

                case ValidatorRejectCode.LengthError:
                    return "Length error";

                case ValidatorRejectCode.UVError:
                    return "Banknote UV properties do not meet the predefined criteria";

                case ValidatorRejectCode.NoiseErrorOnBarcode:
                    return "Bill taken was treated as a barcode but no reliable data can be read from it";

                case ValidatorRejectCode.DataInconsistenceErrorOnBarcode:
                    return "Barcode data was read (at list partially) but is inconsistent";

                case ValidatorRejectCode.SyncOrEndMarkerErrorOnBarcode:
                    return "Barcode was not read as no synchronization was established";

                case ValidatorRejectCode.TrailDataErrorOnBarcode:
                    return "Barcode was read but trailing data is corrupt";

                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Same pattern for failure codes, again falling back to "Unknown error".
        /// </summary>
        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            switch (code)
            {
                case ValidatorFailureCode.DropCassetteMotorFailure:
                    return "Drop Cassette Motor failure";

                case ValidatorFailureCode.TransportSpeedMotorFailure:
                    return "Transport Motor Speed failure";

                case ValidatorFailureCode.TransportMotorFailure:
                    return "Transport Motor failure";

                case ValidatorFailureCode.AligningMotorFailure:
                    return "Aligning Motor failure";

                case ValidatorFailureCode.InitialCassetteStatusFailure:
                    return "Initial Cassette Status failure";

                case ValidatorFailureCode.OpticCanFailure:
                    return "One of the optic sensors has failed to provide its response";

                case ValidatorFailureCode.IndutionSensorFailure:
                    return "Inductive sensor failed to respond";

                case ValidatorFailureCode.CapSensorFailure:
                    return "Capacitance sensor failed to respond";
                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Scans the table in enumeration order and returns the first key whose denomination
        /// matches. Every request also needs the currency to match. Example, with entries
        /// enumerating as 1 = 20 Euro, then 2 = 20 Grn: (20, Grn) returns 2, (20, Euro) returns 1,
        /// and (20, Rub) returns 24. It
        /// takes no lock itself; the callers here hold it.
        /// </summary>
        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            var index = 24;
            foreach (var item in m_MapBillTab)
            {
                if (item.Value.UlDenomination == ulDenom)
                {
                    if (item.Value.ValidatorCurrency == validatorCurrency)
                    {
                        index = item.Key;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// The match ignores case, so "ukr" and "UAH" both give Grn; any code not listed maps to
        /// All.
        /// </summary>
        public ValidatorCurrency GetCurrency(string countryCode)
        {
            var validatorCurrency = ValidatorCurrency.All;

            switch (countryCode.ToUpper())
            {
                case "UAH":
                case "UKR":
                    validatorCurrency = ValidatorCurrency.Grn;
                    break;
                case "RUS":
                    validatorCurrency = ValidatorCurrency.Rub;
                    break;
                case "USA":
                    validatorCurrency = ValidatorCurrency.Dolls;
                    break;

                case "EUR":
                    validatorCurrency = ValidatorCurrency.Euro;
                    break;
            }

            return validatorCurrency;
        }

        /// <summary>
        /// Sends char-array country codes through the same string mapping.
        /// </summary>
        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            var countryCodeString = new string(countryCode);
            return GetCurrency(countryCodeString);
        }

        /// <summary>
        /// Leaves both ref arguments unchanged; in this class, state arrives through the acceptor's
        /// events and CurrentState.
        /// </summary>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {
        }

        /// <summary>
        /// Tries each available port in turn. Each port is reserved and opened, and kept only if
        /// the acceptor connects; otherwise the port is released and the acceptor closed before the
        /// next one. Exceptions from Open are swallowed, so one bad port does not stop the scan.
        /// Ports that cannot be reserved are skipped untouched, and PortName stays "-1" until
        /// Identify sets it.
        /// </summary>
        public override void Detect()
        {
            PortName = @"-1";

            var portList = Utilities.SerialPortManager.AvaliablePorts;

            foreach (var portName in portList)
            {
                if (Utilities.SerialPortManager.ReservePort(portName))
                {
                    try
                    {
                        billAcceptor.Open(portName, PupMode);
                        if (IsOpen)
                        {
                            break;
                        }
                    }
                    catch
                    {
                    }

                    Utilities.SerialPortManager.ReleasePort(portName);
                    billAcceptor.Close();
                }
            }

            if (!IsOpen)
            {
                throw new Validator(ValidatorStatusCode.PortIsNotAvaliable);
            }
        }

        /// <summary>
        /// Always returns true. It sets PortName to the acceptor's actual port, which replaces the
        /// "-1" marker after detection, and stores the serial number only when the device reports
        /// that capability.
        /// </summary>
        public override bool Identify()
        {
            PortName = billAcceptor.DevicePortName;
            var serailNum = billAcceptor.CapDeviceSerialNumber ? billAcceptor.DeviceSerialNumber : string.Empty;
            _serialNumber = serailNum;

            return true;
        }

        /// <summary>
        /// The table is cleared first, so if either array is null it stays empty. Keys are 1-based:
        /// billValues[i] becomes key i + 1, with the enable flag from the same position, so three
        /// values give keys 1, 2 and 3. Escrow and high-security are always false, and the currency
        /// comes from the bill's country code through GetCurrency.
        /// </summary>
        public override void InitializeBillTable()
        {
            var billValues = billAcceptor.BillValues;
            var billValueEnables = billAcceptor.BillValueEnables;

            m_MapBillTab.Clear();

            if (billValues == null)
            {
                return;
            }

            if (billValueEnables == null)
            {
                return;
            }

            for (var i = 0; i < billValues.Length; i++)
            {
                m_MapBillTab.Add((i + 1), new BillInfo
                {
                    BEnabled = billValueEnables[i],
                    UlDenomination = (ulong)billValues[i].Value,
                    ValidatorCurrency = GetCurrency(billValues[i].Country),
                    BEscrow = false,
                    BHighSecurity = false
                });
            }
        }

        /// <summary>
        /// Does nothing; the table content comes entirely from InitializeBillTable.
        /// </summary>
        public override void UpdateBillTable()
        {
        }

        /// <summary>
        /// Closes the acceptor and releases the port reserved under the current PortName.
        /// </summary>
        protected override void DisposeInternal()
        {
            billAcceptor.Close();
            Utilities.SerialPortManager.ReleasePort(PortName);
        }

        #endregion Methods

        /// <summary>
        /// Static Serilog logger that tags entries with this class as source context; all instances
        /// share it.
        /// </summary>
        private static readonly ILogger log = Serilog.Log.ForContext<CashFlowValidator>();

        #region Event delegates

        /// <summary>
        /// These fields hold the exact handler instances attached in the constructor; detaching
        /// them from the acceptor would need these same references.
        /// </summary>
        private readonly PowerUpEventHandler PowerUpDelegate;
        private readonly StackedEventHandler StackedDelegate;
        private readonly ReturnedEventHandler ReturnedDelegate;
        private readonly RejectedEventHandler RejectedDelegate;
        private readonly CashBoxRemovedEventHandler CashBoxRemovedDelegate;
        private readonly JamDetectedEventHandler JamDetectedDelegate;
        private readonly CheatedEventHandler CheatedDelegate;
        private readonly PauseDetectedEventHandler PauseDetectedDelegate;
        private readonly EscrowEventHandler EscrowedDelegate;
        private readonly DisconnectedEventHandler DisconnectedDelegate;
        private readonly ConnectedEventHandler ConnectedDelegate;
        private readonly CashBoxAttachedEventHandler CashBoxAttachedDelegate;
        private readonly PauseClearedEventHandler PauseClearedDelegate;
        private readonly JamClearedEventHandler JamClearedDelegate;
        private readonly OnFailureEventHandler OnFailureDelegate;
        private readonly StackerFullEventHandler OnStackerFullDelegate;

        #endregion Event delegates
    }
}
