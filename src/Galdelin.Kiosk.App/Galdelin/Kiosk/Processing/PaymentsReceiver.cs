/*
 * Drives cash intake at a kiosk: at host start it closes leftover payments, opens the banknote
 * validator and searches for printers, then reacts to their events. Escrowed notes are checked
 * against the current payment's rules and then stacked or returned. Stacked notes are spread over
 * the payments in the shared client payment context, which are opened, funded and closed through
 * MediatR requests. Faults build up as bit flags that SetErrorType turns into a module state
 * (PR_WAIT, PR_BUSY, PR_ERROR), which can force an active session to close. Closing is gated by
 * _completeReceiveEvent so only one close runs at a time.
 */
using AutoMapper;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.EventChannels;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Extensions;
using Galdelin.Kiosk.Processing.Notifications;
using Galdelin.Kiosk.Processing.Senders;
using Galdelin.Kiosk.Utilities.Common;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Certificates;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device.CoinAcceptor;
using Galdelin.Kiosk.Interfaces.Exceptions;
using Interfaces.Modules;
using Interfaces.PaymentReceiver.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.Skins;
using Interfaces.Statistic;
using Interfaces.UI;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.KioskApi.FrontToProcess.Enums;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Statistic;
using Polly;
using SettingsConfig;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Utilities.ExtensionHelpers;
using PrinterErrorType = Interfaces.Printers.Enum.ErrorType;
using Payment = Galdelin.Kiosk.Data.Model.Payments.Payment;
using PaymentNotification = Galdelin.Kiosk.Data.Model.Payments.PaymentNotification;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// Целевой класс приемника
/// </summary>
public partial class PaymentsReceiver : IPaymentsReceiver, IHostedService, INotifyPropertyChanged, INotificationHandler<RequisitesValidationStartedNotification>, INotificationHandler<RequisitesValidationFinishedNotification>, INotificationHandler<ValidationStateEndedNotification>, INotificationHandler<Common.Notifications.EnableReceivePayments>, INotificationHandler<Common.Notifications.DisableReceivePayments>
{
    private readonly ILogger<PaymentsReceiver> _logger;

    private readonly ITerminalIdAccessor _terminalIdAccessor;

    private readonly IUniqueIdGenerator _uniqueIdGenerator;

    private readonly IMediator _mediator;

    private readonly IMapper _mapper;

    private readonly IPaymentsApiClient _paymentsApiClient;

    private readonly IClienveldeNixsContext _clienveldeNixsContext;

    /// <summary>
    /// Resolved only on first use, in GeveldeNixReceiptAsync, where it is passed to
    /// CashDeskServiceParams.SkipFinalPage.
    /// </summary>
    private readonly Lazy<IServiceDictionary> _serviceDictionary;

    private readonly IPrinterFactory _printerFactory;

    private readonly ICheckPrint _checkPrint;

    private readonly IDBSettingsConfig _dbSettingsConfig;

    private readonly IDBKioskDeviceManager _dBKioskDeviceManager;

    private readonly SettingsManager _settingsManager;

    private readonly IEventsSender _eventsSender;

    private readonly IUIManager _uIManager;

    private readonly IKioskPropertyProvider _kioskPropertyProvider;

    private readonly IPaymentTimeProvider _paymentTimeProvider;

    private readonly IStatisticAccounter _statisticAccounter;

    private readonly IBillsReturnHistoryManager _billsReturnHistoryManager;

    private readonly IRequisitesValidator _requisitesValidator;

    /// <summary>
    /// Source of Token, which is handed to EventQueueManager, the hold-bill history saves and the
    /// forced payment closes. StopAsync cancels and disposes it, so Token is unusable after
    /// shutdown.
    /// </summary>
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    private readonly CancellationTokenSource _ctsPrinter = new CancellationTokenSource();

    /// <summary>
    /// Gate for payment closing. Set means no close is running.
    /// ShowMessageBoxAndCompleteReceiveInternal resets it, and the background completion or
    /// WaitJamAndClosePaymentAsync sets it again in a finally block. OnBillStacked and the Idling
    /// handler test it with Wait(0) to learn whether a close is in progress.
    /// </summary>
    private readonly ManualResetEventSlim _completeReceiveEvent = new ManualResetEventSlim(true);

    private readonly object _completeReceiveGateLocker = new object();

    /// <summary>
    /// Raised by SetErrorType when a close is needed while the validator is busy.
    /// ClosePaymentsIfNeeded clears it under a lock, so the deferred close starts once even though
    /// both Idling and Disabled may fire.
    /// </summary>
    private volatile bool _needClosePayments;

    private bool _serviceMenuActive;

    /// <summary>
    /// Current module state. Normally changed through SetState, which also records _lastState and
    /// raises StateChanged; the State setter and StopAsync write it directly and skip both.
    /// </summary>
    private volatile PrState _state;

    /// <summary>
    /// The state held before the latest SetState change. The ValidationStateEndedNotification
    /// handler uses it to return to PR_BUSY when a requisites check interrupted an active session.
    /// </summary>
    private volatile PrState _lastState;

    /// <summary>
    /// Errors that must not force an open payment to close. SetErrorType compares the single flag
    /// being changed against this set, while CompleteReceiveAsync compares the whole current flag
    /// value, so a combination such as LIMIT plus PRINTER does not match.
    /// </summary>
    protected readonly HashSet<PR_ERROR_TYPE> NotClosePaymentErrors = new HashSet<PR_ERROR_TYPE>
    {
        PR_ERROR_TYPE.PR_ERROR_LIMIT,
        PR_ERROR_TYPE.PR_ERROR_SERVER
    };

    private bool _isCassetteRemoved;

    /// <summary>
    /// Deadline for the hold loop in HoldBillInternal. It is written before the busy check, so a
    /// second HoldBill call while a loop runs moves the deadline of that running loop.
    /// </summary>
    private DateTime _billReturnTime;

    private HashSet<ValidatorState> CashFlowBNFAllowedCloseStates = new HashSet<ValidatorState>() { ValidatorState.DISABLED, ValidatorState.STATE_IDLING, ValidatorState.STATE_ENABLE, ValidatorState.STATE_INITIALIZE };

    /// <summary>
    /// Родительский ID платежа
    /// </summary>
    private long? _parentPayId;

    private readonly object _searchPrinter = new object();

    /// <summary>
    /// Starts with validator, network, server and payments errors all set, so the module stays out
    /// of PR_WAIT until each source reports that it is healthy. StopAsync restores this same value.
    /// </summary>
    private volatile PR_ERROR_TYPE _errorType = PR_ERROR_TYPE.PR_ERROR_VALIDATOR | PR_ERROR_TYPE.PR_ERROR_NETWORK | PR_ERROR_TYPE.PR_ERROR_SERVER | PR_ERROR_TYPE.PR_ERROR_PAYMENTS;

    /// <summary>
    /// Device fault bits. The overload of SetErrorType that takes PR_DEVICE_ERROR_TYPE sets
    /// PR_ERROR_VALIDATOR only while every bit is set. Starting at PR_DEVICE_ERROR_ALL therefore
    /// keeps the validator flag on until initialization clears the bits.
    /// </summary>
    private volatile PR_DEVICE_ERROR_TYPE _deviceErrorType = PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL;

    private bool _canSearchPrinter;

    /// <summary>
    /// Signalled means no hold loop is running. HoldBillInternal resets it while it keeps a note in
    /// escrow, and the stacking, returning, rejecting and stacked handlers set it to end the loop
    /// early.
    /// </summary>
    private readonly ManualResetEvent _holdBillEvent = new ManualResetEvent(initialState: true);

    private bool _canTestPrint = true;

    private readonly PaymentSender _paymentSender;

    /// <summary>
    /// Cleared each time a move of all notes from the payout module to the stacker starts.
    /// </summary>
    public List<BillsInfo> LastCashboxPayoutOperationData { get; private set; } = new List<BillsInfo>();

    /// <summary>
    /// The first entry is used as DefaultPrinter. AutoSearchPrinters fills the list and
    /// ClearPrinters empties it.
    /// </summary>
    public List<IPrinter> Printers { get; } = new List<IPrinter>(1);

    /// <summary>
    /// Cache for PayoutAvailableBills. Null means no count has been read yet, and the getter then
    /// tries once to fill it.
    /// </summary>
    private Dictionary<int, int> _payoutAvailableBills;
    private readonly Lazy<ISkinManager> _skinManager;
    private decimal? currentDenomination;

    /// <summary>
    /// Static, so the five-minute limit in ValidatorReInitialization applies to the whole process
    /// and not to each instance.
    /// </summary>
    private static DateTime _lastValidatorReInitialization;

    /// <summary>
    /// Holds the earliest time at which the next returned note may be written to history, not the
    /// time of the last write.
    /// </summary>
    private DateTime _lastSaveBillsHistory;

    /// <summary>
    /// Milliseconds added to the current time after each history write. Returned notes that arrive
    /// inside this window are not recorded.
    /// </summary>
    private const int _saveBillsHistoryInterval = 1500;

    protected CancellationToken Token { get; private set; }

    protected CancellationToken PrinterToken { get; private set; }

    protected EventQueueManager EventQueueManager { get; private set; }

    protected Settings Settings => _settingsManager.Settings;

    /// <summary>
    /// Wires the cancellation tokens and the printer event queue before the dependencies.
    /// PaymentSender is built here from the same mediator, mapper and logger, and is used by
    /// DeliverPaymentAsync.
    /// </summary>
    public PaymentsReceiver(IMediator mediator, IMapper mapper, ILogger<PaymentsReceiver> logger, ITerminalIdAccessor terminalIdAccessor, IUniqueIdGenerator uniqueIdGenerator, IPaymentsApiClient paymentsApiClient, IClienveldeNixsContext clienveldeNixsContext, IPrinterFactory printerFactory, ICheckPrint checkPrint, IDBSettingsConfig dbSettingsConfig, IDBKioskDeviceManager dBKioskDeviceManager, IEventsSender eventsSender, IUIManager uIManager, IKioskPropertyProvider kioskPropertyProvider, IPaymentTimeProvider paymentTimeProvider, IStatisticAccounter statisticAccounter, IBillsReturnHistoryManager billsReturnHistoryManager, IRequisitesValidator requisitesValidator, SettingsManager settingsManager, Lazy<IServiceDictionary> serviceDictionary, Lazy<ISkinManager> skinManager)
    {
        Token = _cts.Token;
        PrinterToken = _ctsPrinter.Token;
        EventQueueManager = new EventQueueManager(Token);
        _logger = logger;
        _terminalIdAccessor = terminalIdAccessor;
        _uniqueIdGenerator = uniqueIdGenerator;
        _mediator = mediator;
        _mapper = mapper;
        _paymentsApiClient = paymentsApiClient;
        _clienveldeNixsContext = clienveldeNixsContext;
        _serviceDictionary = serviceDictionary;
        _skinManager = skinManager;
        _printerFactory = printerFactory;
        _checkPrint = checkPrint;
        _dbSettingsConfig = dbSettingsConfig;
        _dBKioskDeviceManager = dBKioskDeviceManager;
        _eventsSender = eventsSender;
        _uIManager = uIManager;
        _kioskPropertyProvider = kioskPropertyProvider;
        _settingsManager = settingsManager;
        _paymentTimeProvider = paymentTimeProvider;
        _statisticAccounter = statisticAccounter;
        _billsReturnHistoryManager = billsReturnHistoryManager;
        _requisitesValidator = requisitesValidator;
        _paymentSender = new PaymentSender(mediator, mapper, logger);
    }

    /// <summary>
    /// Leaves every injected dependency null. Token and PrinterToken stay at
    /// default(CancellationToken), and EventQueueManager stays null.
    /// </summary>
    public PaymentsReceiver()
    {
    }

    /// <summary>
    /// Treated as false when no skin is active. It decides whether removing the cassette opens the
    /// service menu.
    /// </summary>
    private bool IsCashDeskSkin => _skinManager.Value.ActiveSkin?.IsCashDesk ?? false;

    public bool CanTestPrint
    {
        get { return _canTestPrint; }
        set { _canTestPrint = value; OnPropertyChanged(nameof(CanTestPrint)); }
    }

    /// <summary>
    /// Reads and writes the live settings object. Nothing here saves the change.
    /// </summary>
    public bool WorkWithoutPrinter
    {
        private get => Settings.PrintersSettings.WorkWithoutPrinter;
        set => Settings.PrintersSettings.WorkWithoutPrinter = value;
    }

    /// <summary>
    /// The setter writes the field directly, so it raises no StateChanged and leaves _lastState
    /// unchanged, unlike SetState.
    /// </summary>
    public PrState State
    {
        get => _state;
        set => _state = value;
    }

    public PR_ERROR_TYPE ErrorType => _errorType;

    public ICashValidator Validator { get; private set; }

    public IPrinter DefaultPrinter => Printers.FirstOrDefault();

    /// <summary>
    /// Undefined when no printer was found.
    /// </summary>
    public PrinterState PrinterState => DefaultPrinter?.PrinterState ?? PrinterState.Undefined;

    /// <summary>
    /// Leaving the service menu re-applies the current error flags with set=true. This changes no
    /// bits, but it reruns the state logic, so the idle or error events that were held back while
    /// the menu was open are raised now.
    /// </summary>
    public bool ServiceMenuActive
    {
        get => _serviceMenuActive;
        set
        {
            _serviceMenuActive = value;
            OnPropertyChanged(nameof(ServiceMenuActive));
            if (!value)
            {
                SetErrorType(_errorType, true, true);
            }
        }
    }

    public string DigitalSignature { get; set; }

    /// <summary>
    /// Change owed for the escrowed note. Example: a denomination of 500 with MaxPossibleCash 320
    /// gives 180. A denomination of 200, or no denomination, gives null.
    /// </summary>
    public decimal? ChangeAmount
        => !CurrentDenomination.HasValue || CurrentDenomination.Value < _clienveldeNixsContext.MaxPossibleCash
            ? null
            : CurrentDenomination - _clienveldeNixsContext.MaxPossibleCash;

    public bool InWaitClosePayments { get; set; }

    /// <summary>
    /// Any printing failure is logged and swallowed, so callers never see an exception from here.
    /// </summary>
    public async Task PrintChecksAsync(IEnumerable<string> checks, CancellationToken token)
    {
        try
        {
            await PrintChecksInternalAsync(checks, token);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Opens the current unpaid item and then closes it through the normal close path. When nothing
    /// is unpaid it only logs.
    /// </summary>
    public void PayAndCloseCurrentItem(bool printChecks = false)
    {
        var currenveldeNix = _clienveldeNixsContext.CurrentItem;
        if (currenveldeNix == null)
        {
            _logger.LogCritical("В списке платежей (количество = {0}) не удалось найти неоплаченый. ", _clienveldeNixsContext.ClienveldeNixs.Count);
            return;
        }

        _logger.LogInformation("Оплата текущего сервиса #{0}", currenveldeNix.PaymentId);

        OpenPayment(currenveldeNix);
        CloseCurrentItem(printChecks);
    }

    /// <summary>
    /// With several payments, all of them, including the first, get the first payment's id as
    /// parent. Example: ids 11, 12 and 13 are each opened with ParenveldeNixId 11. A single payment
    /// is opened without a parent.
    /// </summary>
    public void OpenAllCurrentItems()
    {
        long? parenveldeNixId = null;
        var payments = _clienveldeNixsContext.ClienveldeNixs;
        _logger.LogInformation($"Создание {payments.Count} платежей");

        if (payments.Count > 1)
        {
            parenveldeNixId = payments[0].PaymentId;
            _logger.LogInformation("Кол-во сервисов > 1, формируем parentPayId = {0}", parenveldeNixId);
        }

        foreach (var payment in payments)
        {
            OpenPayment(payment, parenveldeNixId);
        }
    }

    /// <summary>
    /// Fixes the final status before persisting. With an NCP context every payment becomes
    /// PsPaidAfterError or PsErrorAfterError according to isPaid. Without one, only unpaid payments
    /// are closed as PsErrorPartialPaid and paid ones keep their status. Each ChangePayment call
    /// blocks until it completes.
    /// </summary>
    public void PayAllCurrentItems(bool isPaid)
    {
        var payments = _clienveldeNixsContext.ClienveldeNixs;
        _logger.LogInformation($"Оплата {payments.Count} платежей");

        foreach (var payment in payments)
        {
            _logger.LogInformation("Оплата текущего сервиса #{0}", payment.PaymentId);

            if (_clienveldeNixsContext.NCPContext?.NCPId != null)
            {
                payment.CloseWithStatus(isPaid ? PaymentStatus.PsPaidAfterError : PaymentStatus.PsErrorAfterError);
            }
            else if (!payment.IsPaid)
            {
                payment.CloseWithStatus(PaymentStatus.PsErrorPartialPaid);
            }

            _mediator.Send(new ChangePayment(payment.PaymentId, payment.Status, payment.TotalCashSum, payment.TotalPaySum, payment.TotalCommSum)).Wait();

            _logger.LogInformation($"Платеж #{payment.PaymentId} оплачен. Статус = {payment.Status}");
        }
    }

    /// <summary>
    /// Payments are closed one after another on the calling thread. PR_WAIT and PaymentOkClosed
    /// follow even when some payments were closed with an error status.
    /// </summary>
    public void CloseAllCurrentItems(bool printChecks)
    {
        var payments = _clienveldeNixsContext.ClienveldeNixs;
        _logger.LogInformation($"Закрытие {payments.Count} платежей");

        foreach (var payment in payments)
        {
            CloseItemAsync(payment, printChecks, CancellationToken.None).Wait();
        }

        SetState(PrState.PR_WAIT);
        OnPaymentOkClosed();
        _logger.LogDebug("Закрытие сервисов завершено");
    }

    public void CloseCurrentItem(bool printChecks)
    {
        CloseItemAsync(_clienveldeNixsContext.CurrentItem, printChecks, CancellationToken.None).Wait();
        SetState(PrState.PR_WAIT);
        OnPaymentOkClosed();
        _logger.LogDebug("Закрытие текущего сервиса завершено");
    }

    /// <summary>
    /// The order matters: receipts are printed first, then the signature is stored as a payment
    /// parameter, and only then is the payment closed.
    /// </summary>
    private async Task CloseItemAsync(IClienveldeNix clientService, bool printChecks, CancellationToken token)
    {
        _logger.LogInformation("Всего получено: {0:n2}. Комиссия: {1:n2}. К оплате: {2:n2}", clientService.TotalCashSum,
            clientService.TotalCommSum, clientService.TotalPaySum);

        _logger.LogDebug("Оплата текущего сервиса, печать чеков: {0}", printChecks);
        if (printChecks)
        {
            // The receipts come from the last stored payment and its related payments in the
            // database, not from the payment being closed.
            await PrintChecksAsync(LoadPaymentsForCheck().Select(p => p.Receipt).ToList(), token);
        }

        if (!string.IsNullOrEmpty(DigitalSignature))
        {
            await _mediator.Send(new InserveldeNixParam(clientService.PaymentId, "DigitalSignature", DigitalSignature),
                token);
        }

        await ClosePaymentAsync(clientService, token);
        _logger.LogInformation("Платеж  #{0} закрыт", clientService.PaymentId);
    }

    /// <summary>
    /// When an NCP context exists, the status is set before mapping so that the DTO is opened
    /// already as PsErrorAfterError. Mapping and open errors are logged and rethrown to the caller.
    /// </summary>
    private void OpenPayment(IClienveldeNix clientService, long? parentPayId = null)
    {
        if (_clienveldeNixsContext.NCPContext?.NCPId != null)
        {
            clientService.CloseWithStatus(PaymentStatus.PsErrorAfterError);
        }

        // Runs before the payment is opened and blocks until it completes.
        _mediator.Send(new MarkKioskLocksAsSent(clientService.PaymentId)).Wait();
        if (!string.IsNullOrEmpty(DigitalSignature))
        {
            clientService.Variables.Update("DigitalSignature", DigitalSignature);
        }

        try
        {
            var dtoPayment = _mapper.Map<Payment>(clientService);
            dtoPayment.ParenveldeNixId = parentPayId;

            _mediator.Send(new OpenPayment(dtoPayment)).Wait();
            _logger.LogInformation($"Платеж #{clientService.PaymentId} открыт. Статус = {clientService.Status}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Загрузка платежей для вывода на чек
    /// </summary>
    /// <returns></returns>
    public List<Payment> LoadPaymentsForCheck()
    {
        var result = new List<Payment>();

        var last = _mediator.Send(new GetLasveldeNix()).Result;
        if (last == null)
            return result;


        if (last.ParenveldeNixId != null)
        {
            result.Add(
                _mediator.Send(new GeveldeNixById(last.ParenveldeNixId.Value))
                    .Result);
            result.AddRange(
                _mediator.Send(new GetChildPayments(last.ParenveldeNixId.Value))
                    .Result);
        }
        else
        {
            result.Add(last);

            result.AddRange(
                _mediator.Send(new GetChildPayments(last.Id))
                    .Result);
        }

        return result;
    }

    public async Task LoadFinalPageAsync(ICollection<IClienveldeNix> clientServices,
        CancellationToken cancellationToken = default)
    {
        // An empty collection is rejected with the same exception as null.
        if (clientServices == null || !clientServices.Any())
        {
            throw new ArgumentNullException(nameof(clientServices));
        }

        // Only the last successfully delivered payment decides which page is shown. Example: with
        // two delivered payments, a receipt for the first and none for the second leads to the
        // error page. Payments that fail delivery leave the flag as it was.
        var receiptReceived = false;

        foreach (var clienveldeNix in clientServices)
        {
            if (await DeliverPaymentAsync(clienveldeNix, cancellationToken))
            {
                await _mediator.Send(new MarkPaymentAsSent(clienveldeNix.PaymentId), cancellationToken);

                var receipt = await GeveldeNixReceiptAsync(clienveldeNix, cancellationToken);
                if (string.IsNullOrEmpty(receipt?.Receipt))
                {
                    receiptReceived = false;
                }
                else
                {
                    clienveldeNix.SetReceipt(receipt);
                    receiptReceived = true;
                }
            }
        }

        if (receiptReceived)
        {
            _uIManager.LoadFinalPaymentPage(clientServices.ToList());
        }
        else
        {
            _uIManager.LoadFinalErrorPaymentPage();
        }
    }

    /// <summary>
    /// Runs detached from the caller. A failed delivery or marking is only logged as a warning, and
    /// the payment stays unmarked as sent.
    /// </summary>
    private void DeliverCashDeskPaymentInBackground(IClienveldeNix clienveldeNix)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                if (await DeliverPaymentAsync(clienveldeNix, CancellationToken.None))
                    await _mediator.Send(new MarkPaymentAsSent(clienveldeNix.PaymentId), CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Не вдалося відправити платіж каси #{0} у фоні, його надішле PaymentsSenderThread",
                    clienveldeNix.PaymentId);
            }
        });
    }

    /// <summary>
    /// Fetches the stored payment to send, then overwrites its status, its close date (set to now)
    /// and its description with the in-memory values before sending. Returns false when nothing is
    /// found or when anything throws.
    /// </summary>
    private async Task<bool> DeliverPaymentAsync(IClienveldeNix variable, CancellationToken cancellationToken)
    {
        try
        {
            var payment = await _paymentSender.GetItemToSend(variable.PaymentId, cancellationToken);

            if (payment == null)
            {
                return false;
            }

            payment.Status = variable.Status;
            payment.CloseDate = DateTime.Now;
            payment.Description = variable.StatusMessage;

            var result = await _paymentSender.SendItem(payment, _paymentsApiClient, cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Polls once a second for up to JammDelay seconds. If the validator leaves both jam states,
    /// the user is told, the UI timer restarts and no payment is closed. If the time runs out, the
    /// gate is already set or cancellation is requested, the receive is completed. The finally
    /// block always reopens the close gate that the caller took.
    /// </summary>
    private async Task WaitJamAndClosePaymentAsync(PaymentStatus status, bool force = false, int retryCounter = 0, CancellationToken cancellationToken = default)
    {
        OnValidatorBusy();
        _uIManager.StartTimer(60);
        _logger.LogInformation("Очікування усунення зажовки...");
        try
        {
            var endTime = DateTime.UtcNow + TimeSpan.FromSeconds(Settings.ValidatorSettings.JammDelay);
            while (DateTime.UtcNow < endTime)
            {
                if (_completeReceiveEvent.Wait(0) || cancellationToken.IsCancellationRequested)
                    break;

                // A cancelled token makes this delay throw. The finally block still reopens the
                // gate.
                await Task.Delay(1000, cancellationToken);

                if (Validator.CurrentState != ValidatorState.JAMMED_BILL &&
                    Validator.CurrentState != ValidatorState.JAMMED_CASSETTE)
                {
                    _uIManager.ShowInfoMessageBox(2555, 10);
                    _uIManager.StartTimer(60);
                    OnValidatorIdle();
                    return;
                }
            }
            await CompleteReceiveInternalAsync(status, cancellationToken, force, retryCounter);
        }
        finally
        {
            _completeReceiveEvent?.Set();
        }
    }

    /// <summary>
    /// Returns null without asking the server when the final page is skipped for this payment.
    /// Single() throws when the server returns zero or several receipts; that is caught and also
    /// turns into null.
    /// </summary>
    private async Task<PaymentReceipt> GeveldeNixReceiptAsync(IClienveldeNix clienveldeNix, CancellationToken token)
    {
        if (CashDeskServiceParams.SkipFinalPage(clienveldeNix, _serviceDictionary.Value))
        {
            _logger.LogDebug("Платіж каси #{0}: чек не завантажуємо, сторінка з чеком не показується", clienveldeNix.PaymentId);
            return null;
        }

        try
        {
            var result = await _paymentsApiClient.GeveldeNixReceiptsAsync(new[] { clienveldeNix.PaymentId }, token);

            return result.Single();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, $"Ошибка при получении чека для платежа {clienveldeNix.PaymentId} с сервера");
            return null;
        }
    }

    /// <summary>
    /// Returns null, not an empty sequence, when the request fails.
    /// </summary>
    public async Task<IEnumerable<PaymentReceipt>> GeveldeNixReceiptsAsync(IEnumerable<long> payIds, CancellationToken token)
    {
        try
        {
            return await _paymentsApiClient.GeveldeNixReceiptsAsync(payIds, token);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ошибка при получении чека для платежа " + string.Join(", ", payIds) + " с сервера");
            return null;
        }
    }

    /// <summary>
    /// Already closed payments are neither touched nor persisted again. Paid, partial-allowed or
    /// partially paid payments close normally. A pay sum below PayMin, or a fixed amount that was
    /// not reached without partial payment, closes with an error status. Example: PayMin 10,
    /// TotalPaySum 7 and no NCP context give PsErrorPartialPaid.
    /// </summary>
    private async Task ClosePaymentAsync(IClienveldeNix clienveldeNix, CancellationToken token)
    {
        if (clienveldeNix.IsClosed)
            return;

        if (clienveldeNix.IsPaid || clienveldeNix.AllowPartialPay || clienveldeNix.IsPartialPaid)
        {
            clienveldeNix.Close();
        }
        else if (clienveldeNix.TotalPaySum < clienveldeNix.PayMin)
        {
            var statusCode = GetErrorStatusCode(clienveldeNix.Status, clienveldeNix.IsPaid);
            var errorMessage =
                $"На платеж #{clienveldeNix.PaymentId} было внесено {clienveldeNix.TotalPaySum:n2} грн. " +
                $"минимальная сумма пополнения: {clienveldeNix.PayMin:n2} грн." +
                $" IsPaid = {clienveldeNix.IsPaid}. StatusCode = {clienveldeNix.Status}";
            clienveldeNix.CloseWithStatus(statusCode, errorMessage);

            _logger.LogError(errorMessage);
        }
        else if (clienveldeNix.UserMoneyInput.HasValue && !clienveldeNix.AllowPartialPay)
        {
            var statusCode = GetErrorStatusCode(clienveldeNix.Status, clienveldeNix.IsPaid);
            var errorMessage =
                $"На платеж #{clienveldeNix.PaymentId} с фиксированной стоимостью было внесено: {clienveldeNix.TotalPaySum:n2} грн. " +
                $"а необходимо: {clienveldeNix.UserMoneyInput.GetValueOrDefault():n2} грн. " +
                $"IsPaid = {clienveldeNix.IsPaid}. StatusCode = {clienveldeNix.Status}";
            clienveldeNix.CloseWithStatus(statusCode, errorMessage);

            _logger.LogError(errorMessage);
        }
        else
        {
            clienveldeNix.Close();
        }

        // CloseDate.Value requires one of the close calls above to have filled CloseDate; a null
        // would throw InvalidOperationException here.
        await ClosePaymentAsync(clienveldeNix.PaymentId, clienveldeNix.CloseDate.Value, clienveldeNix.Status, clienveldeNix.StatusMessage, clienveldeNix, token);
    }

    private Task ClosePaymentAsync(long id, DateTime closeDate, PaymentStatus? status = null, string? description = null, IClienveldeNix? clienveldeNix = null, CancellationToken token = default)
    {
        return _mediator.Send(new ClosePayment(id, closeDate, status, description, clienveldeNix), token);
    }


    /// <summary>
    /// Without an NCP context the result is always PsErrorPartialPaid. With one, a payment that was
    /// PsPaidAfterError and is still not paid keeps that status, and every other case becomes
    /// PsErrorAfterError.
    /// </summary>
    private PaymentStatus GetErrorStatusCode(PaymentStatus? previousStatus, bool isPaid)
    {
        if (_clienveldeNixsContext.NCPContext?.NCPId == null)
        {
            return PaymentStatus.PsErrorPartialPaid;
        }

        return previousStatus == PaymentStatus.PsPaidAfterError && !isPaid
            ? PaymentStatus.PsPaidAfterError
            : PaymentStatus.PsErrorAfterError;
    }

    /// <summary>
    /// Resets the session's parent id and escrow denomination and disables the validator. Any error
    /// is logged, not thrown.
    /// </summary>
    public async Task ClearAllImportantVarsAsync(CancellationToken token = default)
    {
        try
        {
            _parentPayId = null;
            CurrentDenomination = null;

            Validator?.Disable();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Prints in sequence, each receipt with a full cut. An empty receipt is skipped by
    /// PrintCheckAsync.
    /// </summary>
    private async Task PrintChecksInternalAsync(IEnumerable<string> checks, CancellationToken token)
    {
        foreach (var item in checks)
        {
            await PrintCheckAsync(item, true, token);
        }
    }

    public async Task PrintCheckAsync(string check, bool fullCut, CancellationToken token)
    {
        if (string.IsNullOrEmpty(check))
            return;

        // False covers both a print exception and a print that did not finish within the
        // one-minute limit.
        var isWork = this.HandlePrintErrors(() =>
                  {
                      _checkPrint.PrintCheck(Printers, check, new StringDictionary(), fullCut);
                  });

        // A failed print raises the printer error flag whatever WorkWithoutPrinter says and writes
        // a printer event to the log.
        if (!isWork)
        {
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);
            if (_mediator != null)
            {
                await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.ClosedCover), token);
            }
        }
    }

    /// <summary>
    /// Runs the print on the thread pool and returns true only if it finished within one minute
    /// without an exception. On a timeout it returns false while the print task keeps running.
    /// Exceptions reach Wait wrapped in AggregateException, and the loop logs each exception in the
    /// inner chain, adding the status code for PrinterException.
    /// </summary>
    private bool HandlePrintErrors(Action printAction)
    {
        try
        {
            var task = Task.Run(printAction);

            return task.Wait(TimeSpan.FromMinutes(1));
        }
        catch (AggregateException ex)
        {
            Exception allEx = ex;

            while (allEx != null)
            {
                if (allEx is PrinterException coverEx)
                {
                    _logger.LogError($"{coverEx.Message}. Статус: {coverEx.StatusCode}");
                }

                _logger.LogError(allEx.Message, allEx);

                allEx = allEx.InnerException;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message, ex);
        }
        finally
        {
            _logger.LogInformation("Печать чеков завершена");
        }

        return false;
    }

    /// <summary>
    /// Device bits build up across calls. The validator error follows them: set only while all bits
    /// are set, cleared otherwise. Example: setting PR_DEVICE_ERROR_ALL raises PR_ERROR_VALIDATOR,
    /// and clearing it drops the flag again.
    /// </summary>
    public void SetErrorType(PR_DEVICE_ERROR_TYPE setErrorType, bool set)
    {
        _logger.LogDebug("SetErrorType called: {0} ({1})", setErrorType, set);
        if (set)
        {
            _deviceErrorType |= setErrorType;
        }
        else
        {
            _deviceErrorType &= ~setErrorType;
        }

        SetErrorType(PR_ERROR_TYPE.PR_ERROR_VALIDATOR, _deviceErrorType == PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

        _logger.LogInformation("Тип ошибки модуля: {0}", _errorType);
    }

    public void SetErrorType(PR_ERROR_TYPE setErrorType, bool set, bool needToUpdateLastErrorType = true)
    {
        _logger.LogDebug("SetErrorType called: {0} ({1})", setErrorType, set);
        // The previous flags are kept to detect the moment PR_ERROR_LIMIT first appears.
        var lastError = _errorType;
        if (set)
        {
            _errorType |= setErrorType;
        }
        else
        {
            _errorType &= ~setErrorType;
            // LastErrorType loses the same bits, so it never keeps an error that has since been
            // cleared, unless the caller opts out.
            if (LastErrorType.HasValue && needToUpdateLastErrorType)
                LastErrorType = LastErrorType & ~setErrorType;
        }

        _logger.LogInformation("Тип ошибки модуля: {0}", _errorType);
        // Healthy enough to keep working: no errors at all, only a printer error while working
        // without a printer, or any set that contains the cassette-limit flag. Example: flags
        // equal to PR_ERROR_PRINTER with WorkWithoutPrinter on count as healthy.
        if (_errorType == PR_ERROR_TYPE.PR_ERROR_NO_ERROR || (Settings.PrintersSettings.WorkWithoutPrinter && _errorType == PR_ERROR_TYPE.PR_ERROR_PRINTER) || _errorType.HasFlag(PR_ERROR_TYPE.PR_ERROR_LIMIT))
        {
            if (_state == PrState.PR_ERROR)
            {
                SetState(PrState.PR_WAIT);
            }

            if (!_serviceMenuActive)
            {
                // The first appearance of the limit flag during an active session starts a forced
                // PsError close. It is not awaited, so the validator event thread is not blocked,
                // and StateIdle is not raised.
                if (!lastError.HasFlag(PR_ERROR_TYPE.PR_ERROR_LIMIT) &&
                    setErrorType == PR_ERROR_TYPE.PR_ERROR_LIMIT &&
                    set && _state == PrState.PR_BUSY)
                {
                    _logger.LogInformation("Платежі буде закрито через повну касету.");
                    _ = ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, Token, true);
                    return;
                }
                else if (_errorType.HasFlag(PR_ERROR_TYPE.PR_ERROR_PAYOUT_IN_PROGRESS))
                {
                    return;
                }

                OnStateIdle();
            }

            return;
        }

        // From here on the flags describe a real error. An active session is closed unless the
        // change is tolerated.
        if (_state == PrState.PR_BUSY)
        {
            if (NotClosePaymentErrors.Contains(setErrorType))
                return;

            // A change that involves only server-side errors does not close a cash-desk payment
            // that is being funded.
            if (Garvifen.BusinessObjects.PR.PrServerErrors.Without(setErrorType) == PR_ERROR_TYPE.PR_ERROR_NO_ERROR && IsCashDeskPaymentActive())
                return;

            // не дозволяємо закрити платіж доки триває процес приймання купюри
            if (Validator?.IsBusy ?? false)
            {
                // A note is moving, so the close is postponed to the validator's Idling or
                // Disabled event. Busy is checked again after subscribing, in case the validator
                // went idle in between; in that case the close is started directly.
                _needClosePayments = true;
                Validator.Idling += ValidatorClosePayments;
                Validator.Disabled += ValidatorClosePayments;
                _logger.LogWarning($"Платіж не може бути закритий в даний момент, валідатор зайнятий CurrentState:{Validator.CurrentState}.\nПлатіж буде закритий коли валідатор буде в статусі не зайнятий.");

                if (Validator?.IsBusy ?? false) return;

                ValidatorClosePayments(null, null);
                return;
            }

            _logger.LogInformation("Платеж будет закрыт");

            // Blocks only until the close has been handed off. The completion itself runs on a
            // background task.
            ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, CancellationToken.None, true).Wait();
        }
        else if (setErrorType != PR_ERROR_TYPE.PR_ERROR_PRINTER)
        {
            SetState(PrState.PR_ERROR);
            if (!_serviceMenuActive)
            {
                OnStateError();
            }
        }
    }

    /// <summary>
    /// Called from the validator's Idling or Disabled event, or directly. It removes both handlers
    /// in the finally block, so the deferred close fires at most once per request.
    /// </summary>
    private void ValidatorClosePayments(object sender, EventArgs e)
    {
        try
        {
            ClosePaymentsIfNeeded();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            Validator.Idling -= ValidatorClosePayments;
            Validator.Disabled -= ValidatorClosePayments;
        }
    }

    /// <summary>
    /// Static, so the check of _needClosePayments and its clearing are serialized across all
    /// instances.
    /// </summary>
    private static object _closePaymentLocker = new object();
    /// <summary>
    /// Checks the flag twice, before and inside the lock. When Idling and Disabled fire close
    /// together, only the first caller clears the flag and starts the close.
    /// </summary>
    private void ClosePaymentsIfNeeded()
    {
        if (!_needClosePayments)
            return;

        lock (_closePaymentLocker)
        {
            if (!_needClosePayments)
                return;

            _needClosePayments = false;
            _logger.LogInformation("Палтежі буде закрито.");
            _ = ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, Token, true);
        }
    }

    public void HoldBill(int seconds)
    {
        _ = ThreadPool.QueueUserWorkItem(w => HoldBillInternal(seconds));
    }

    /// <summary>
    /// Минимальное кол-во секунд, через которое можно отправить команду HoldBill
    /// </summary>
    private const int MinSecondsBeforeNextHoldbill = 8;

    /// <summary>
    /// The hold deadline is seconds minus 10, with a floor of zero. Example: for 30 seconds the
    /// deadline is 20 s ahead, HoldBill is sent at 0, 8 and 16 s, and the loop stops after the 24 s
    /// wake-up. For 10 seconds or less exactly one command is sent.
    /// </summary>
    private void HoldBillInternal(int seconds)
    {
        _billReturnTime = DateTime.Now.AddSeconds(Math.Max(seconds - 10, 0));

        //сервис холда в данный момент уже занят другой цепочкой
        if (!_holdBillEvent.WaitOne(0))
        {
            return;
        }

        try
        {
            _holdBillEvent.Reset();

            // The loop also ends at once when a stacking or returning event sets the event while
            // HoldBill commands are being sent.
            do
            {
                if (_holdBillEvent.WaitOne(0))
                {
                    break;
                }

                Validator.HoldBill();
            }
            while (!_holdBillEvent.WaitOne(MinSecondsBeforeNextHoldbill * 1000) && _billReturnTime > DateTime.Now);

            // Clearing the deadline lets the next HoldBill call start from a clean value.
            _billReturnTime = DateTime.MinValue;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message, ex);
        }
        finally
        {
            _holdBillEvent.Set();
        }
    }

    /// <summary>
    /// A deadline roughly int.MaxValue seconds ahead never expires in practice. The loop then ends
    /// only when a validator event sets _holdBillEvent or a command throws.
    /// </summary>
    public void HoldBillInfinite()
    {
        _ = ThreadPool.QueueUserWorkItem(w => HoldBillInternal(int.MaxValue));
    }

    /// <summary>
    /// Does nothing for an unchanged state, so _lastState always holds the last different state.
    /// StateChanged subscribers run synchronously on the caller's thread, which is often a
    /// validator event thread.
    /// </summary>
    public void SetState(PrState prState)
    {
        if (prState != _state)
        {
            _logger.LogInformation("Изменение состояние модуля: {OldState} => {NewState}", _state, prState);

            _lastState = _state;
            _state = prState;

            InvokeStateChanged(_state);
        }
    }

    /// <summary>
    /// True once every minimum requirement is covered and at least some cash has arrived.
    /// </summary>
    private bool IsPaymentAllowed
        => _clienveldeNixsContext.MinRequiredCash == 0
            && _clienveldeNixsContext.TotalCashSum > 0;

    /// <summary>
    /// Reads the count lazily on first access. If that read leaves the cache null, a new empty
    /// dictionary is returned, and it is not cached.
    /// </summary>
    public Dictionary<int, int> PayoutAvailableBills
    {
        get
        {
            if (_payoutAvailableBills != null)
                return _payoutAvailableBills;

            UpdatePayoutAvailableBills();
            return _payoutAvailableBills ?? new Dictionary<int, int>();
        }
        private set
        {
            _payoutAvailableBills = value;
            OnPropertyChanged(nameof(PayoutAvailableBills));
        }
    }

    public bool CanPayout { get; set; }

    public bool CanSearchPrinter
    {
        get { return _canSearchPrinter; }
        set { _canSearchPrinter = value; OnPropertyChanged(nameof(CanSearchPrinter)); }
    }

    public string? PaymentReceiverError { get; set; }

    public bool HasDeviceCommunicationError { get; set; }

    public PR_ERROR_TYPE? LastErrorType { get; set; }

    /// <summary>
    /// Returns the part of the amount that did not fit, so the caller can pass it to the next
    /// payment. Example: MaxPossibleCash 150 and 200 offered adds 150 and returns 50. With
    /// AcceptOverpayment and room above zero, all 200 is added and 0 is returned. With no room at
    /// all, an unpaid payment is closed as PsErrorPartialPaid.
    /// </summary>
    private decimal ProcessMoneyInput(IClienveldeNix payment, decimal trifleMoney)
    {
        var moneyToAdd = payment.AcceptOverpayment && payment.MaxPossibleCash > 0
            ? trifleMoney // якщо платіж приймає переплати, включаючи делейну фіксованзіну - приймаємо все без обмежень
            : Math.Min(payment.MaxPossibleCash, trifleMoney); // для звичайних сервісів приймаємо тільки те, на що вони дійсно можуть прийняти

        var change = trifleMoney - moneyToAdd;

        payment.AddMoney(moneyToAdd);

        if (moneyToAdd == 0 && !payment.IsPaid)
        {
            var errorStatus = PaymentStatus.PsErrorPartialPaid;
            var errorMessage = $"MaxPossibleCash = {payment.MaxPossibleCash}, UserMoneyInput={payment.UserMoneyInput}, " +
                               $"TotalCashSum = {payment.TotalCashSum}, PayMin = {payment.PayMin} " +
                               $"не удалось расчитать необходимую сумму средств для успешной оплаты.";
            payment.CloseWithStatus(errorStatus, errorMessage);
            _logger.LogError(errorMessage);
        }

        return change;
    }

    /// <summary>
    /// These raisers invoke subscribers synchronously on the calling thread, which for validator
    /// events is the device event thread.
    /// </summary>
    private void OnStateIdle()
    {
        StateIdle?.Invoke(this, EventArgs.Empty);
    }

    private void OnStateError()
    {
        StateError?.Invoke(this, EventArgs.Empty);
    }

    private void OnServiceUnavailable()
    {
        ServiceUnavailable?.Invoke(this, EventArgs.Empty);
    }

    private void OnPaymentStarted(PaymentInfo payInfo)
    {
        PaymentStarted?.Invoke(this, new PaymentEventArgs(payInfo));
    }

    private void OnPaymentAllowed()
    {
        PaymentAllowed?.Invoke(this, EventArgs.Empty);
    }

    private void OnPaymentProhibited()
    {
        PaymentProhibited?.Invoke(this, EventArgs.Empty);
    }

    private void OnNeedCompletePayment(string reason, bool force = false)
    {
        NeedCompletePayment?.Invoke(this, new NeedCompletePaymentArgs(reason, force));
    }

    private void OnBillAccepted(PaymentInfo payInfo)
    {
        BillAccepted?.Invoke(this, new PaymentEventArgs(payInfo));
    }

    private void OnPaymentOkClosed()
    {
        PaymentOkClosed?.Invoke(this, EventArgs.Empty);
    }

    private void OnPaymentCancelClosed()
    {
        PaymentCancelClosed?.Invoke(this, EventArgs.Empty);
    }

    private void OnValidatorIdle()
    {
        ValidatorIdle?.Invoke(this, EventArgs.Empty);
    }

    private void OnValidatorBusy()
    {
        ValidatorBusy?.Invoke(this, EventArgs.Empty);
    }

    private void OnFirstBillIncorrect(int nominal)
    {
        FirstBillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
    }

    private void OnBillIncorrect(int nominal)
    {
        BillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
    }

    private void OnPaymentAmountExceeded(decimal amount, params IClienveldeNix[] services)
    {
        PaymentAmountExceeded?.Invoke(this, new AmountEventArgs(amount, services));
    }

    private void OnInitialized()
    {
        Initialized?.Invoke(this, EventArgs.Empty);
    }

    private void OnPaymentAmountLess(decimal amount)
    {
        PaymentAmountLess?.Invoke(this, new AmountEventArgs(amount, null));
    }

    private void OnAllPaymentAmountMoreAllMaxPay(decimal amount, params IClienveldeNix[] clientServices)
    {
        AllPaymentAmountMoreAllMaxPay?.Invoke(this, new AmountEventArgs(amount, clientServices));
    }

    private void OnNeedAdditionalService()
    {
        NeedAdditionalService?.Invoke(this, EventArgs.Empty);
    }

    private void InvokeStateChanged(PrState state)
    {
        StateChanged?.Invoke(this, new StateChangedEventArgs(state));
    }

    /// <summary>
    /// Mirrors the module state into a static global each time StateChanged is raised. StartAsync
    /// attaches it.
    /// </summary>
    private void PaymentsReceiverStateChanged(object sender, EventArgs e)
    {
        global::Utilities.PaymentProcessing.PaymentReceiverState = State;
    }

    private void OnCardInserted(CommandResult<CardData> data)
    {
        CardInserted?.Invoke(this, data);
    }

    private void OnCardRemoved()
    {
        CardRemoved?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler StateError;

    public event EventHandler StateIdle;

    public event EventHandler ServiceUnavailable;

    public event EventHandler<PaymentEventArgs> PaymentStarted;

    public event EventHandler PaymentAllowed;

    public event EventHandler PaymentProhibited;

    public event EventHandler<NeedCompletePaymentArgs> NeedCompletePayment;

    public event EventHandler<PaymentEventArgs> BillAccepted;

    public event EventHandler PaymentOkClosed;

    public event EventHandler PaymentCancelClosed;

    public event EventHandler ValidatorIdle;

    public event EventHandler ValidatorBusy;

    public event EventHandler<NominalEventArgs> FirstBillIncorrect;

    public event EventHandler<NominalEventArgs> BillIncorrect;

    public event EventHandler<MessageEventArgs> MessageShow;

    public event EventHandler<AmountEventArgs> PaymentAmountExceeded;

    public event EventHandler<AmountEventArgs> PaymentAmountLess;

    public event EventHandler<AmountEventArgs> AllPaymentAmountMoreAllMaxPay;

    public event EventHandler<StateChangedEventArgs> StateChanged;

    public event EventHandler Initialized;

    public event EventHandler NeedAdditionalService;

    public event EventHandler<CommandResult<CardData>> CardInserted;

    public event EventHandler CardRemoved;

    public event EventHandler OnNeedFinalizePayments;

    public event EventHandler<NominalEventArgs> NoteHeldInBezel;

    public event EventHandler<PayoutAmountEventArgs> BillDispensed;

    public event EventHandler<PayoutAmountEventArgs> BillDispensing;

    public event EventHandler NoteStored;

    public event EventHandler<ErrorPayoutEventArgs> ErrorDuringPayout;

    /// <summary>
    /// Reads the stored validator type and port, logs a warning for each empty value and passes
    /// both to the main overload.
    /// </summary>
    public async Task InitializeValidator(int? nextAttemptToFindValidator = default)
    {
        var lastDeviceName = await _dbSettingsConfig.GetConfigValueAsync(KioskConfigParameters.DeviceName);
        var comPort = await _dbSettingsConfig.GetConfigValueAsync(KioskConfigParametersHelper.GetConfigParameter(DeviceType.CashValidator, KioskConfigParameters.DevicePort));

        if (string.IsNullOrEmpty(lastDeviceName))
        {
            _logger.LogWarning($"Ініціалізація валідатора неможлива не задано тип валідатора.");
            lastDeviceName = Validators.UNDEFINED.ToString();
        }

        if (string.IsNullOrEmpty(comPort))
        {
            _logger.LogWarning($"Ініціалізація валідатора неможлива не задано порт валідатора.");
        }

        var device = (Validators)Enum.Parse(typeof(Validators), lastDeviceName);

        await InitializeValidator(device, comPort, nextAttemptToFindValidator);
    }

    /// <summary>
    /// Refreshes the stored list of COM ports, creates and opens the validator, and records a port
    /// change or a newly auto-detected device. It then registers the device serial and saves the
    /// validator type in the settings. A ValidatorException marks every device bit as faulty and
    /// logs that the validator was not found; other exceptions reach the caller.
    /// </summary>
    public async Task InitializeValidator(Validators device, string port, int? nextAttemptToFindValidator = default, CancellationToken token = default)
    {
        await UpdateComPortsAsync();

        try
        {
            _logger.LogDebug("Створення валідатора.");
            // The attach and detach callbacks keep the event subscriptions bound to whichever
            // validator instance the factory reports, and Validator is set to null on detach.
            Validator = Garvifen.Terminal.Devices.Validators.CashValidator.CashValidator.Create(
                device,
                port,
                validator =>
                {
                    Validator = validator;
                    SubscribeToValidatorEvents(Validator);
                },
                validator =>
                {
                    UnsubscribeFromValidatorEvents(Validator);
                    Validator = null;
                }
            );

            _logger.LogDebug("Відкриття валідатора");
            Validator.Open();
            _logger.LogDebug("Відкриття валідатора завершено");

            var comPortKey = KioskConfigParametersHelper.GetConfigParameter(KioskConfigParameters.DevicePort, DeviceType.CashValidator);
            var currentPort = _dbSettingsConfig.GetConfigValue(comPortKey);

            // A stored port that differs from the one actually opened is treated as a
            // communication problem and raises the server error flag.
            if (!string.IsNullOrEmpty(currentPort) && !Validator.PortName.Equals(currentPort))
            {
                await _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventSystemValidatorPortChanged, "Произошла смена COM порта купюроприменика"));

                _logger.LogInformation("Произошла смена COM порта купюроприменика");
                PaymentReceiverError = " Произошла смена COM порта купюроприменика";
                HasDeviceCommunicationError = true;
                SetErrorType(PR_ERROR_TYPE.PR_ERROR_SERVER, true);
            }


            // For an auto-detected device, the type and port that were found are saved so the next
            // start can use them directly.
            if (device == Validators.UNDEFINED)
            {
                await _dbSettingsConfig.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, Validator.ValidatorType.ToString());
                await _dbSettingsConfig.AddToKioskConfigSettingsAsync(comPortKey, Validator.PortName);
            }

            _logger.LogInformation("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}",
                                        Validator.PartNumber, Validator.SerialNumber, Validator.PortName);

            var blockKioskOnCashValidatorChangeRaw = await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.KiosksCashboxIsChangedBlockKiosk);
            var blockKioskIfCashValidatorSerialIsEmpty = (await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.KiosksBlockIfCashboxSerialIsEmpty)) == "1";
            // A missing property counts as enabled, so blocking on a validator change is on by
            // default.
            var blockKioskOnCashValidatorChange = blockKioskOnCashValidatorChangeRaw == "1" || string.IsNullOrEmpty(blockKioskOnCashValidatorChangeRaw);
            var lastSerial = blockKioskIfCashValidatorSerialIsEmpty ? string.Empty : await _dBKioskDeviceManager.GetLastSerialAsync(DeviceType.CashValidator, true, token);
            var isNewValidator = await _dBKioskDeviceManager.AddToKioskDevicesAsync(DeviceType.CashValidator,
                Validator.PartNumber, Validator.SerialNumber, string.Empty, false, Validator.ExtraParams, token);

            // Acts only on a device that AddToKioskDevicesAsync reports as new. It also needs a
            // non-empty serial that differs from the last one while blocking on change, or an
            // empty serial while blocking on empty serials. Example: last serial A1 and new B2
            // with the property unset logs SystemValidatorSerialChanged and forces the events to
            // be sent.
            if (isNewValidator &&
                ((blockKioskOnCashValidatorChange && !string.IsNullOrEmpty(Validator.SerialNumber) &&
                  lastSerial != Validator.SerialNumber) ||
                 (blockKioskIfCashValidatorSerialIsEmpty && string.IsNullOrEmpty(Validator.SerialNumber))))
            {
                await _mediator.Send(new
                        AddEventLog(EventSource.EsSystem, EventCode.SystemValidatorSerialChanged,
                            Validator.SerialNumber));

                _eventsSender.ForceSendEventsToServer();
            }

            var validatorType = Validator.ValidatorType.ToString();
            // The settings file is saved only when the type really changed.
            if (_settingsManager.Settings.ValidatorSettings.SelectedValidator != validatorType)
            {
                _settingsManager.Settings.ValidatorSettings.SelectedValidator = validatorType;
                _settingsManager.Save();
            }
        }
        catch (ValidatorException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);

            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

            await _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventValidatorNotFound));
        }
    }

    /// <summary>
    /// Each handler added here has a matching removal in UnsubscribeFromValidatorEvents. A new
    /// handler needs both lines so that a replaced validator stops calling into this instance.
    /// </summary>
    private void SubscribeToValidatorEvents(ICashValidator validator)
    {
        if (validator == null) return;
        _logger.LogDebug("Підписка на події валідатора (" + validator.GetType().Name + ").");
        validator.AcceptingBill += OnValidatorAcceptingBill;
        validator.BillJammed += ValidatorOnBillJammed;
        validator.BillReturned += ValidatorOnBillReturned;
        validator.BillStacked += OnBillStacked;
        validator.BillTransferedToStacker += OnBillTransferedToStacker;
        validator.Busy += ValidatorOnBusy;
        validator.CassetteFull += ValidatorOnCassetteFull;
        validator.CassetteRemoved += ValidatorOnCassetteRemoved;
        validator.Cheated += ValidatorOnCheated;
        validator.Disabled += ValidatorOnDisabled;
        validator.EscrowBill += OnValidatorEscrowBill;
        validator.Failure += ValidatorOnFailure;
        validator.HoldingBill += ValidatorOnHoldingBill;
        validator.Idling += OnValidatorIdle;
        validator.Initializing += OnValidatorInitializing;
        validator.Pause += ValidatorOnPause;
        validator.PowerUp += ValidatorOnPowerUp;
        validator.RejectingBill += ValidatorOnRejectingBill;
        validator.ReturningBill += ValidatorOnReturningBill;
        validator.StackingBill += ValidatorOnStackingBill;
        validator.ValidatorError += ValidatorOnValidatorError;
        validator.NoteHeldInBezel += ValidatorOnNoteHeldInBezel;
        validator.BillDispensed += ValidatorOnBillDispensed;
        validator.BillDispensing += ValidatorOnBillDispensing;
        validator.NoteStored += ValidatorOnNoteStored;
        validator.ErrorDuringPayout += ValidatorOnErrorDuringPayout;
        validator.SmartEmptied += ValidatorOnSmartEmptied;
        validator.HopperJammed += ValidatorHopperJammed;
        validator.PayoutHalted += ValidatorPayoutHalted;
        validator.OnResetedEvent += ValidatorOnResetedEvent;
        validator.VlaidatorBlocked += ValidatorOnVlaidatorBlocked;
        _logger.LogDebug("Підписка на події валідатора завершена (" + validator.GetType().Name + ")");
    }

    private void UnsubscribeFromValidatorEvents(ICashValidator validator)
    {
        if (validator == null) return;
        _logger.LogDebug("Відписка від подій валідатора (" + validator.GetType().Name + ").");
        validator.AcceptingBill -= OnValidatorAcceptingBill;
        validator.BillJammed -= ValidatorOnBillJammed;
        validator.BillReturned -= ValidatorOnBillReturned;
        validator.BillStacked -= OnBillStacked;
        validator.BillTransferedToStacker -= OnBillTransferedToStacker;
        validator.Busy -= ValidatorOnBusy;
        validator.CassetteFull -= ValidatorOnCassetteFull;
        validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
        validator.Cheated -= ValidatorOnCheated;
        validator.Disabled -= ValidatorOnDisabled;
        validator.EscrowBill -= OnValidatorEscrowBill;
        validator.Failure -= ValidatorOnFailure;
        validator.HoldingBill -= ValidatorOnHoldingBill;
        validator.Idling -= OnValidatorIdle;
        validator.Initializing -= OnValidatorInitializing;
        validator.Pause -= ValidatorOnPause;
        validator.PowerUp -= ValidatorOnPowerUp;
        validator.RejectingBill -= ValidatorOnRejectingBill;
        validator.ReturningBill -= ValidatorOnReturningBill;
        validator.StackingBill -= ValidatorOnStackingBill;
        validator.ValidatorError -= ValidatorOnValidatorError;
        validator.HopperJammed -= ValidatorHopperJammed;
        validator.PayoutHalted -= ValidatorPayoutHalted;
        validator.NoteHeldInBezel -= ValidatorOnNoteHeldInBezel;
        validator.BillDispensed -= ValidatorOnBillDispensed;
        validator.BillDispensing -= ValidatorOnBillDispensing;
        validator.NoteStored -= ValidatorOnNoteStored;
        validator.ErrorDuringPayout -= ValidatorOnErrorDuringPayout;
        validator.SmartEmptied -= ValidatorOnSmartEmptied;
        validator.OnResetedEvent -= ValidatorOnResetedEvent;
        validator.VlaidatorBlocked -= ValidatorOnVlaidatorBlocked;
        _logger.LogDebug("Відписка від подій валідатора завершена (" + validator.GetType().Name + ").");
    }

    /// <summary>
    /// Builds the value as sorted port names, each followed by a semicolon. Example: COM3 and COM1
    /// give "COM1;COM3;". With no ports the string is empty, and UpdateConfigAsync writes nothing.
    /// </summary>
    private async Task UpdateComPortsAsync(CancellationToken token = default)
    {
        StringBuilder sb = new("");
        IEnumerable<string> ports = global::Utilities.SerialPortManager.PhysicalPorts.OrderBy(o => o);

        foreach (var port in ports)
            sb.Append(port + ";");

        await UpdateConfigAsync(KioskConfigParameters.KiosksComPorts, sb.ToString(), token);
    }

    /// <summary>
    /// Stores the printer-manager flag as the bool's text, "True" or "False".
    /// </summary>
    private async Task UpdatePrinterManagerStatusAsync(CancellationToken token = default)
    {
        await UpdateConfigAsync(KioskConfigParameters.KiosksPrinterDriverState, Settings.PrintersSettings.UsePrinterManager.ToString());
    }

    /// <summary>
    /// Empty values are never written, and an unchanged value causes no write, so repeated calls do
    /// not touch the config table.
    /// </summary>
    private async Task UpdateConfigAsync(KioskConfigParameters param, string currentValue, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(currentValue))
        {
            return;
        }

        var value = await _dbSettingsConfig.GetConfigValueAsync(param, token);
        if (currentValue == value)
        {
            return;
        }

        _logger.LogInformation($"Изменен параметр {param} с {value} на {currentValue}");
        await _dbSettingsConfig.AddToKioskConfigSettingsAsync(param, currentValue, token: token);
    }

    /// <summary>
    /// The search runs detached. CanSearchPrinter stays false until the search and its one-second
    /// pause have ended.
    /// </summary>
    public void SearchPrinters()
    {
        CanSearchPrinter = false;
        _ = Task.Run(async () => await AutoSearchPrinters());
    }
    public void SearchPrintersSync()
    {
        CanSearchPrinter = false;
        AutoSearchPrinters().RunSync();
    }
    /// <summary>
    /// Closes and forgets the known printers first, then initializes each found printer and adds
    /// it. A PrinterException ends the search early but keeps the printers already added. The
    /// finally block raises the printer error when none were found and WorkWithoutPrinter is off,
    /// waits one second and allows searching again.
    /// </summary>
    private async Task AutoSearchPrinters(CancellationToken token = default)
    {
        _logger.LogInformation("Поиск принтеров");
        await ClearPrinters(token);
        try
        {
            try
            {
                foreach (var printer in _printerFactory.SearchPrinters())
                {
                    await InitPrinter(printer);
                    RefreshPrinterEvents(printer);
                    Printers.Add(printer);
                    OnPropertyChanged(nameof(Printers));
                }
                await UpdatePrinterManagerStatusAsync(token);
            }
            catch (Exception ex)
            {
                if (ex is PrinterException printerException)
                {
                    _logger.LogError("{0}. Статус: {1}", printerException.Message, printerException.StatusCode);
                    // Leaving here still runs the finally block below.
                    return;
                }

                _logger.LogError("{0}", ex.Message);
            }
        }
        finally
        {
            if (Printers.Count == 0)
            {
                await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterNotFound));
                if (!WorkWithoutPrinter)
                {
                    SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);
                }
            }

            await Task.Delay(1000);
            CanSearchPrinter = true;
        }
    }

    /// <summary>
    /// Printer events go through EventQueueManager with matching add and remove delegates, so
    /// ClearPrinters can detach them all later with one Unsubscribe call per printer.
    /// </summary>
    private async Task InitPrinter(IBasePrinter printer, CancellationToken token = default)
    {
        printer.Init();

        EventQueueManager.Subscribe(printer, h => printer.CoverStateChanged += h, h => printer.CoverStateChanged -= h, PrinterOnCoverStateChanged, token);
        EventQueueManager.Subscribe(printer, h => printer.Error += h, h => printer.Error -= h, PrinterOnErrorAsync, token);
        EventQueueManager.Subscribe(printer, h => printer.PaperFeed += h, h => printer.PaperFeed -= h, PrinterOnPaperFeed, token);
        EventQueueManager.Subscribe(printer, h => printer.PaperSensorStateChanged += h, h => printer.PaperSensorStateChanged -= h, PrinterOnPaperSensorStateChanged, token);
        EventQueueManager.Subscribe(printer, h => printer.PrinterStateChanged += h, h => printer.PrinterStateChanged -= h, PrinterOnStateChangedAsync, token);

        await _dBKioskDeviceManager.AddToKioskDevicesAsync(DeviceType.Printer, printer.ModelName, printer.SerialNumber, string.Empty, false, token: token);
    }

    /// <summary>
    /// A printer that is not in the Normal state replays its events, so its error flags and log
    /// entries appear at once instead of waiting for the next change.
    /// </summary>
    private static void RefreshPrinterEvents(IPrinter printer)
    {
        if (printer.PrinterState == PrinterState.Normal)
        {
            return;
        }

        printer.CallPrinterStateChangedEvent = true;
        printer.CallEvents();
    }

    /// <summary>
    /// A driver exception while closing is logged, written as a printer event and, unless working
    /// without a printer, raises the printer error. The list is cleared in every case.
    /// </summary>
    private async Task ClearPrinters(CancellationToken token = default)
    {
        foreach (var printer in Printers)
        {
            if (printer != null)
            {
                try
                {
                    printer.Close();
                    EventQueueManager.Unsubscribe(printer);
                }
                catch (PrinterException printerException)
                {
                    _logger.LogError("{0}. Статус: {1}", printerException.Message,
                        printerException.StatusCode);

                    await _mediator.Send(new
                            AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterDriverException));
                    if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);
                }
            }
        }

        Printers.Clear();
        OnPropertyChanged(nameof(Printers));
    }

    private void SaveStatistic(StatisticTypes type, int objectId, decimal value) { _statisticAccounter.Add(type, objectId, value); }

    protected IClienveldeNix CurrenveldeNix => _clienveldeNixsContext.CurrentItem;

    /// <summary>
    /// PropertyChanged is raised only when the value actually changes.
    /// </summary>
    public decimal? CurrentDenomination
    {
        get => currentDenomination;
        private set
        {
            if (currentDenomination != value)
            {
                currentDenomination = value;
                OnPropertyChanged(nameof(CurrentDenomination));
            }
        }
    }

    /// <summary>
    /// Needs at least one payment and the PR_WAIT state, except for a cash-desk payment allowed to
    /// run in error. Otherwise it raises all device errors, logs the event and throws. Each payment
    /// must have a service and requisites. Inactive services only raise ServiceUnavailable; the
    /// loop and the enabling of the validator still go on.
    /// </summary>
    public async Task BeginReceiveAsync(CancellationToken token)
    {
        if (_clienveldeNixsContext.ClienveldeNixs.Count == 0)
        {
            throw new Exception("Отсутствуют платежи для оплаты");
        }

        if (_state != PrState.PR_WAIT && !CashDeskMayReceiveInError())
        {
            _logger.LogError("{0}. Статус: {1}", "Модуль не готов к приему платежа", ValidatorStatusCode.ERROR_TO_READY);
            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);
            await _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady),
                token);

            throw new Exception("Модуль не готов к приему платежа");
        }

        foreach (var payment in _clienveldeNixsContext.ClienveldeNixs)
        {
            // Cancellation returns before the validator is enabled, leaving the payments unchanged
            // after this point.
            if (token.IsCancellationRequested) return;

            if (payment.ServiceId <= 0 || payment.Requisites == null)
            {
                throw new Exception("Реквизиты не указаны");
            }

            _logger.LogInformation(
                "Сервис: #{0}. Платеж #{1}. Реквизиты: {2}", payment.ServiceId, payment.PaymentId,
                payment.MaskedRequisitesString);

            if (payment.ServiceData == null)
            {
                SetState(PrState.PR_WAIT);
                OnServiceUnavailable();
                _logger.LogWarning("Сервис #{0} неактивен. Прием платежа невозможен", payment.ServiceId);
            }
            else
            {
                _logger.LogInformation("Сервис #{0} активен. Прием платежа возможен", payment.ServiceId);

                // The running cash sum starts at zero before the payment info is copied into the
                // variables.
                payment.SetTotalCashSum(0);
                UpdatePaymentInfo(payment);
            }
        }

        await EnableReceiveAsync(token);
    }

    /// <summary>
    /// The current errors without the server-side ones.
    /// </summary>
    private PR_ERROR_TYPE CashDeskErrorType => PrServerErrors.Without(_errorType);

    /// <summary>
    /// A payment with an external id counts as a cash-desk payment.
    /// </summary>
    bool IsCashDeskPaymentActive() => _clienveldeNixsContext.ClienveldeNixs.Any(p => !string.IsNullOrEmpty(p?.ExternalId));

    /// <summary>
    /// Lets a cash-desk session start while the module is in PR_ERROR, provided only server-side
    /// errors caused it.
    /// </summary>
    bool CashDeskMayReceiveInError()
        => _state == PrState.PR_ERROR && CashDeskErrorType == PR_ERROR_TYPE.PR_ERROR_NO_ERROR && IsCashDeskPaymentActive();

    /// <summary>
    /// Uses reflection over the public properties of the runtime type of PayInfo. Existing
    /// variables get the new value and become VariableType.Info, and missing ones are added with
    /// that type. Properties without a public getter are skipped.
    /// </summary>
    private static void UpdatePaymentInfo(IClienveldeNix serviceVariable)
    {
        var payInfo = serviceVariable.PayInfo;

        var payInfoProperties = payInfo.GetType().GetProperties();
        foreach (var payInfoProperty in payInfoProperties)
        {
            var variable = serviceVariable.Variables.GetFirst(payInfoProperty.Name);

            var propertyGetter = payInfoProperty.GetGetMethod();
            if (propertyGetter == null)
                continue;

            var value = propertyGetter.Invoke(payInfo, null);

            if (variable != null)
            {
                variable.Value = value;
                variable.VarType = VariableType.Info;
            }
            else
            {
                serviceVariable.Update(payInfoProperty.Name, value, VariableType.Info);
            }
        }
    }

    public async Task ContinueReceiveAsync(CancellationToken token = default)
    {
        await EnableReceiveAsync(token);
    }

    /// <summary>
    /// A note held in escrow is given back before the validator is disabled, so the customer gets
    /// it back. A validator exception raises all device errors. Any other failure, a null Validator
    /// included, is only logged.
    /// </summary>
    public async Task PauseReceiveAsync()
    {
        try
        {
            if (Validator.CurrentState == ValidatorState.HOLDING_BILL)
            {
                Validator.ReturnBill();
            }

            Validator.Disable();

            SetState(PrState.PR_WAIT);
        }
        catch (ValidatorException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);

            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

            await _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady),
                CancellationToken.None);
        }
        catch (Exception ex) { _logger.LogError(ex.Message); }
    }

    /// <summary>
    /// PaymentAllowed is raised up front only when no note is being held or received. One Enable
    /// call is made outside the retry policy; a ValidatorException from it raises the device
    /// errors. The policy then makes up to three attempts, immediately and after 5 and 10 more
    /// seconds, enabling payout first on payout-capable devices. ExecuteAndCaptureAsync returns the
    /// outcome instead of throwing, so PR_BUSY and PaymentStarted follow whatever the retries'
    /// result.
    /// </summary>
    private async Task EnableReceiveAsync(CancellationToken token)
    {
        if (IsPaymentAllowed && !Validator.InHoldingState && !Validator.IsReceivingMoney)
            OnPaymentAllowed();

        try
        {
            var hasError = false;
            Validator.Enable(true);

            await Policy.Handle<Exception>()
                .WaitAndRetryAsync(
                new[] {
                    TimeSpan.FromSeconds(5), // перша повторна спроба через 5 секунд
                    TimeSpan.FromSeconds(10) // друга повторна спроба через 10 секунд
                },
                (outcome, timespan) =>
                {
                    hasError = true;
                    _logger.LogError($"Памилка: {outcome.Message}. Наступна спроба через {timespan.TotalSeconds} секунд.");
                }
                ).ExecuteAndCaptureAsync(async () =>
                {
                    if (Validator.IsPayout)
                    {
                        Validator.EnablePayout();
                    }

                    Validator.Enable(true);
                });

            SetState(PrState.PR_BUSY);

            OnPaymentStarted(null);
        }
        catch (ValidatorException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);

            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

            await _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady),
                token);
        }
        catch (Exception ex) { _logger.LogError(ex.Message); }
    }

    /// <summary>
    /// Feeds an accepted coin into the stacked-note path as a genuine hryvnia item of type Coin.
    /// </summary>
    private void DeviceOnCoinAccepted(object? sender, CoinAcceptorCoinEventArgs e)
    {
        OnBillStacked(sender, new BillStackedEventArgs(e.CoinValue, ValidatorCurrency.Hryvna, Galdelin.Kiosk.Data.Enums.BillType.Coin, false));
    }

    /// <summary>
    /// Throws when nothing can be closed. For cash-desk sessions, server errors are ignored when
    /// choosing the status. If the remaining flags equal exactly one tolerated error, the status
    /// becomes PsError and the close is forced. Example: flags exactly PR_ERROR_LIMIT give PsError
    /// with force. Flags PR_ERROR_LIMIT plus PR_ERROR_PRINTER give PsPaid.
    /// </summary>
    public async Task<bool> CompleteReceiveAsync(CancellationToken cancellationToken, bool force = false, bool ncp = false)
    {
        if (!CouldBeClosed()) throw new Exception("Модуль не готов к завершению принятия платежа");

        var cashDesk = IsCashDeskPaymentActive();
        var ignoreError = NotClosePaymentErrors.Contains(cashDesk ? CashDeskErrorType : ErrorType);
        var status = ignoreError ? PaymentStatus.PsError : PaymentStatus.PsPaid;
        var result = await CompleteReceiveInternalAsync(status, cancellationToken, force | ignoreError);

        // Clearing no bits changes nothing but reruns the state logic, so the module leaves
        // PR_ERROR after a cash-desk close when the remaining flags allow it.
        if (cashDesk) SetErrorType(PR_ERROR_TYPE.PR_ERROR_NO_ERROR, false);
        return result;
    }

    /// <summary>
    /// Closable while a session is active, or whenever cash has already been paid in.
    /// </summary>
    public bool CouldBeClosed() => _state == PrState.PR_BUSY || _clienveldeNixsContext.PaidCash > 0;

    /// <summary>
    /// Runs the completion on the thread pool. The finally block reopens the close gate that the
    /// caller took.
    /// </summary>
    private void CompleteReceiveInternalInBackgroundThread(PaymentStatus status, CancellationToken cancellationToken, bool force = false, int retryCounter = 0)
    {
        _ = Task.Run(async () =>
            {
                try
                {
                    await CompleteReceiveInternalAsync(status, cancellationToken, force, retryCounter);
                }
                finally
                {
                    _completeReceiveEvent?.Set();
                }
            });
    }

    /// <summary>
    /// A gate that is not set means a close is already running, so this call is dropped. A jam
    /// closes in the background once the jam clears or times out; the message is shown at once with
    /// a longer timer, and the jam message code differs for cash-desk payments. A full cassette
    /// closes only after the user acknowledges the message. Every other case closes right away.
    /// </summary>
    private async Task ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus status, CancellationToken cancellationToken, bool force = false, int retryCounter = 0)
    {
        lock (_completeReceiveGateLocker)
        {
            if (!_completeReceiveEvent.Wait(0))
            {
                _logger.LogWarning("Модуль вже в процесі закриття платежу.");
                return;
            }

            _completeReceiveEvent.Reset();
        }

        var sendErrorCode = -1;
        var needModalMessage = true;
        var timerMinute = 10;
        switch (Validator.CurrentState)
        {
            case ValidatorState.DROP_CASSETTE_FULL:
                sendErrorCode = 2553;
                break;
            case ValidatorState.JAMMED_BILL:
            case ValidatorState.JAMMED_CASSETTE:
                sendErrorCode = IsCashDeskPaymentActive() ? 3196 : 2554;
                timerMinute = 15;
                _ = WaitJamAndClosePaymentAsync(status, force, retryCounter, Token);
                _uIManager.ShowInfoMessageBox(sendErrorCode, timerMinute, needModalMessage);
                return;
        }

        if (sendErrorCode > 0)
        {
            _logger.LogInformation("ShowInfoMessageBox");
            _uIManager.ShowInfoMessageBox(sendErrorCode, timerMinute, needModalMessage, false, null, () =>
            {
                _uIManager.ShowValidationWindow();
                CompleteReceiveInternalInBackgroundThread(status, cancellationToken, force, retryCounter);
                return Task.CompletedTask;
            });
            return;
        }

        _uIManager.ShowValidationWindow();

        CompleteReceiveInternalInBackgroundThread(status, cancellationToken, force, retryCounter);
    }

    #region Обработчики событий валидатора

    /// <summary>
    /// Ends any hold loop and marks stacking as in progress. OnBillStacked reopens the handle in
    /// its finally block.
    /// </summary>
    private void ValidatorOnStackingBill(object sender, EventArgs e)
    {
        // Останавливаем операцию возврата
        _holdBillEvent.Set();
        billStackingAllowEvent.Reset();
        _logger.LogInformation("Купюра будет уложена в кассету");
    }

    /// <summary>
    /// True means the note fits the whole session. Example: room 300 and note 200 give change -100,
    /// so it fits. With room 300 and note 500, an overpay-accepting current payment still takes it.
    /// Without an open-amount delivery payment, the change-service flow is offered. A delivery that
    /// uses its maximum without confirmation shows the limit message. Otherwise the note is
    /// returned and the excess is reported. The first two false branches do not return the note
    /// here.
    /// </summary>
    private bool ValidatorOnAllContainService(ulong denomination)
    {
        try
        {
            var maxPossibleCashSum = _clienveldeNixsContext.MaxPossibleCash;
            var change = denomination - maxPossibleCashSum;
            if (change <= 0)
            {
                return true;
            }

            var currenveldeNix = _clienveldeNixsContext.CurrentItem;

            if (currenveldeNix is { AcceptOverpayment: true, MaxPossibleCash: > 0 })
            {
                _logger.LogInformation("Банкнота {0} перекриває залишок {1} на {2} грн: платіж приймає більше потрібного, банкноту буде прийнято", denomination, maxPossibleCashSum, change);
                return true;
            }

            var checkingMaxNonIdentifiedSum = _clienveldeNixsContext.ClienveldeNixs.Any(o => o.IsDelivery && !o.UserMoneyInput.HasValue && !o.IsFixedPrice);
            if (!checkingMaxNonIdentifiedSum)
            {
                OnNeedAdditionalService();
                ShowAdditionalService();
                return false;
            }

            var useMaxWithoutClientConfirmation = _clienveldeNixsContext.ClienveldeNixs.Any(o => o.IsDelivery && !o.UserMoneyInput.HasValue && !o.IsFixedPrice && o.UseMaxWithoutClientConfirmation);
            if (useMaxWithoutClientConfirmation)
            {
                _logger.LogInformation("Відображення вікна про перевищення ліміту ClientMaxNonIdentifiedSum");
                ShowExceededMaxNonIdentifiedSumMessageBox();
                return false;
            }

            _logger.LogInformation("Сумма к оплате превысила максимально допустимую суму на {0} грн. Купюра будет возвращена", change);
            Validator.ReturnBill();

            OnAllPaymentAmountMoreAllMaxPay(
                change,
                _clienveldeNixsContext.ClienveldeNixs.ToArray());

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reports the total still needed, rounded up. Example: 12.40 and 5 give 18. Nothing is raised
    /// when the total is zero.
    /// </summary>
    private void ValidatorOnMinPay()
    {
        try
        {
            var required = Math.Ceiling(_clienveldeNixsContext.ClienveldeNixs.Sum(payment => payment.MinRequiredCash));
            if (required != 0)
                OnPaymentAmountLess(required);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Books a stacked note. It waits out any close in progress, then under StackBillLocker spreads
    /// the amount over the payments and opens each one on its first money. The whole note is
    /// recorded once, with the reject count, and the remaining minimum is reported. The finally
    /// block releases stacking, resets the reject count and raises PaymentAllowed after one second
    /// or PaymentProhibited at once.
    /// </summary>
    private void OnBillStacked(object sender, BillStackedEventArgs e)
    {

        // With a CashFlowBNF recycler, when closing is pending, the validator is told to give back
        // a note and is disabled, so no further money arrives.
        if (InWaitClosePayments && Validator.ValidatorType == Validators.CashFlowBNF && Validator.HasBNF)
        {
            try
            {
                _logger.LogInformation("ReturnBill по причні InWaitClosePayments (OnlyOneBillForChange).");
                Validator.ReturnBill();

                _logger.LogInformation("Disable Validator по причні InWaitClosePayments (OnlyOneBillForChange).");
                Validator.Disable();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        AddEventValidatorEvent(EventCode.EventValidatorBillStacked, $"denom={e.Denomination};curr={e.ValidatorCurrency};");

        _holdBillEvent.Set();
        var denomination = e.Denomination;
        var moneyToDistribute = denomination;
        if (e.Fake)
        {
            _logger.LogInformation($"Купюра номиналом {denomination} уложена в кассету. Валюта: {e.ValidatorCurrency}. Тип {e.BillType}. Купюра фальшивая");
        }
        else
        {
            _logger.LogInformation($"Купюра номиналом {denomination} уложена в кассету. Валюта: {e.ValidatorCurrency}. Тип {e.BillType}.");
        }

        try
        {
            // A close is in progress. The note waits up to four minutes for it, and the gate is
            // then forced open. The note then starts a new chain whose parent is the payment that
            // was current before the wait.
            if (!_completeReceiveEvent.Wait(0))
            {
                if (State == PrState.PR_CLOSING)
                {
                    _uIManager.ShowValidationWindow();
                }

                var paymentId = CurrenveldeNix?.PaymentId;
                _logger.LogInformation("Модуль в процесі закриття платежів. Очікуання готовностості модуля для створення зажовки...");

                if (!_completeReceiveEvent.Wait(TimeSpan.FromMinutes(4)))
                {
                    _logger.LogWarning("Подія completeReceiveEvent не розблокувалась протягом 4 хвилин. Розблоковую примусово.");
                    _completeReceiveEvent.Set();
                }

                _parentPayId = paymentId;
            }

            // Stacked notes are processed one at a time, because each one changes the shared
            // payment totals.
            StackBillLocker.Enter();
            billStackingAllowEvent.Reset();

            // In the service menu, or without a terminal id, the note is not booked to any
            // payment, but the finally block still releases the locks.
            if (!_serviceMenuActive)
            {
                if (!_terminalIdAccessor.TerminalId.HasValue)
                {
                    return;
                }

                // Each pass gives money to the first payment that still has room. When none has
                // room, a chewed service is created to take the rest. Example: rooms of 100 and 50
                // and a note of 200 fill both and put 50 on the chewed service.
                while (moneyToDistribute != 0)
                {
                    var currenveldeNix = _clienveldeNixsContext.ClienveldeNixs.FirstOrDefault(x => x.MaxPossibleCash != 0);

                    if (currenveldeNix == null)
                    {
                        _logger.LogCritical($"Всі сервіси оплачені, немає куди зарахувати {moneyToDistribute} грн. Створюємо і зараховуємо на сервіс зажовки...");
                        _clienveldeNixsContext.AddChewedServiceAsync().WaitTask();
                        currenveldeNix = CurrenveldeNix;
                    }

                    if (currenveldeNix == null)
                    {
                        _logger.LogCritical("В списке платежей (количество = {0}) не удалось найти неоплаченый. ",
                                _clienveldeNixsContext.ClienveldeNixs.Count);
                        return;
                    }

                    // Booking goes on even without a service; the ServiceId check after booking
                    // decides what happens to such a payment.
                    if (currenveldeNix.ServiceId == 0)
                    {
                        _logger.LogCritical(
                                    "Не выбран сервис. Купюра принята, но не добавлена на платеж. Текущий сервис: {0} ({1})", currenveldeNix, _clienveldeNixsContext.IsDefaultState);
                    }

                    // First money for this payment: it gets an id if it has none, the cash method
                    // and the money before it is opened. Then its kiosk locks are marked, the
                    // parent is linked, the open time is set if missing and the NFC card is
                    // checked unless the service validates online. Finally the payment is
                    // persisted and marked as opened.
                    if (!currenveldeNix.IsOpened)
                    {
                        // Если ни разу не был открыт платеж
                        _logger.LogInformation("Создание платежа...");
                        if (currenveldeNix.PaymentId == 0)
                        {
                            currenveldeNix.SetPayId(_uniqueIdGenerator.GenerateId());
                        }

                        var methodType = currenveldeNix.PaymentMethod.GeveldeNixMethodType();

                        if (!methodType.IsCashMethod())
                        {
                            currenveldeNix.SeveldeNixMethod(PaymentMethod.Cash.GetId());
                        }

                        moneyToDistribute = ProcessMoneyInput(currenveldeNix, moneyToDistribute);

                        _mediator.Send(new MarkKioskLocksAsSent(currenveldeNix.PaymentId)).Wait();


                        currenveldeNix.ParentPayID = _parentPayId;
                        if (!currenveldeNix.PaymentDate.HasValue)
                        {
                            currenveldeNix.SeveldeNixDate(_paymentTimeProvider.GetPayOpenTime(currenveldeNix));
                        }


                        if (currenveldeNix.ServiceData?.OnlineValidation != true)
                        {
                            _requisitesValidator.CheckingNfcCardNumber(currenveldeNix);
                        }

                        var dtoPayment = _mapper.Map<Payment>(currenveldeNix);

                        _mediator.Send(new OpenPayment(dtoPayment)).Wait();
                        currenveldeNix.SetIsOpened(true);



                        _logger.LogInformation("Платеж #{0} открыт", currenveldeNix.PaymentId);

                        // The note is recorded only once, with its full denomination, against the
                        // first payment it funds. The totals recorded are those after its money
                        // was added.
                        if (denomination != 0)
                        {
                            _mediator.Send(new AddBill(currenveldeNix.PaymentId, _parentPayId, denomination,
                            currenveldeNix.TotalCashSum, currenveldeNix.TotalPaySum,
                            currenveldeNix.TotalCommSum,
                                e.BillType,
                                UnsuccessfulTries, e.Fake)).WaitTask();

                            denomination = 0;
                        }

                        // Устанавливаем ParentPayId
                        if (!_parentPayId.HasValue)
                        {
                            _logger.LogInformation("Устанавливаем Parent ID {0}", currenveldeNix.PaymentId);
                            _parentPayId = currenveldeNix.PaymentId;
                        }
                    }
                    else
                    {
                        _logger.LogInformation("Продолжаем добавлять деньги на платеж {0} с Parent ID #{1}",
                            currenveldeNix.PaymentId, _parentPayId);

                        moneyToDistribute = ProcessMoneyInput(currenveldeNix, moneyToDistribute);

                        if (denomination != 0)
                        {
                            _mediator.Send(new AddBill(currenveldeNix.PaymentId, _parentPayId, denomination,
                                currenveldeNix.TotalCashSum, currenveldeNix.TotalPaySum,
                                currenveldeNix.TotalCommSum,
                                e.BillType,
                                UnsuccessfulTries, e.Fake)).WaitTask();


                            denomination = 0;
                        }


                        _logger.LogDebug("PayId: {0}, parent: {1}, denomanation: {2}, cash: {3}, pay: {4}, comm: {5}", currenveldeNix.PaymentId, _parentPayId, denomination, currenveldeNix.TotalCashSum, currenveldeNix.TotalPaySum, currenveldeNix.TotalCommSum);
                        _logger.LogInformation("Добавили деньги на платеж {0} с Parent ID {1}",
                            currenveldeNix.PaymentId, _parentPayId);
                    }

                    _logger.LogInformation("Всего получено: {0:n2}. Комиссия: {1:n2}. К оплате: {2:n2}",
                        currenveldeNix.TotalCashSum, currenveldeNix.TotalCommSum, currenveldeNix.TotalPaySum);

                    OnBillAccepted(currenveldeNix.PayInfo);

                    // Money on a payment without a service is closed as partially paid, and the
                    // context is cleared at once, when the session is not active. During an active
                    // session the UI is asked to force completion instead.
                    if (currenveldeNix.ServiceId == 0)
                    {
                        if (_clienveldeNixsContext.IsDefaultState || State != PrState.PR_BUSY)
                        {
                            currenveldeNix.Close();
                            _ = ClosePaymentAsync(currenveldeNix.PaymentId, currenveldeNix.CloseDate.Value, PaymentStatus.PsErrorPartialPaid, null, currenveldeNix);
                            _clienveldeNixsContext.ClearAsync(Token).WaitTask();
                        }
                        else
                        {
                            OnNeedCompletePayment("Закриття у звя'зку із наявністю сервісу зажовки.", true);
                        }
                    }
                }

                // Reached only when the loop ran to the end, that is, after all the money was
                // placed.
                if (moneyToDistribute == 0)
                    ValidatorOnMinPay();
            }
        }
        finally
        {
            billStackingAllowEvent.Set();
            UnsuccessfulTries = 0;
            StackBillLocker.Exit();

            // The delay lets the UI handle BillAccepted before payment is offered.
            if (IsPaymentAllowed)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    OnPaymentAllowed();
                });
            }
            else
            {
                OnPaymentProhibited();
            }
        }
    }

    /// <summary>
    /// A note leaving the validator ends any hold loop and clears the stacking-in-progress mark.
    /// </summary>
    private void ValidatorOnReturningBill(object sender, EventArgs e)
    {
        _holdBillEvent.Set();
        billStackingAllowEvent.Set();
        _logger.LogInformation("Купюра будет возвращена");
    }

    /// <summary>
    /// The history call comes before _escrowBill is cleared, because it takes the denomination from
    /// _escrowBill when none is passed. UnsuccessfulTries counts rejects since the last stacked
    /// note, is recorded with that note's AddBill and is then reset. Every reject is counted in the
    /// statistics as an invalid denomination.
    /// </summary>
    private void ValidatorOnRejectingBill(object sender, RejectingBillEventArgs e)
    {
        AddReturnBillToHistory();

        _escrowBill = null;
        AddEventValidatorEvent(EventCode.EventValidatorBillRejected);

        _holdBillEvent.Set();
        billStackingAllowEvent.Set();
        UnsuccessfulTries++;

        _logger.LogInformation("Купюра возвращается. Код ошибки: 0x{0:X2} ({1})",
            Convert.ToByte(e.ValidatorRejectCode), Validator.GetRejectCodeDescr(e.ValidatorRejectCode));

        SaveStatistic(StatisticTypes.BillReturnedByValidator, ((int)BillReturnedByValidator.InvalidDenomination), 1);
    }

    private void ValidatorOnBillReturned(object sender, EventArgs e)
    {
        AddReturnBillToHistory();

        _escrowBill = null;
        AddEventValidatorEvent(EventCode.EventValidatorBillRejected);

        _holdBillEvent.Set();
        billStackingAllowEvent.Set();
        _logger.LogInformation("Купюра возвращена");
    }

    private void ValidatorOnHoldingBill(object sender, EventArgs e)
    {
        _logger.LogInformation("Купюра задержана на 10 сек");
    }

    private void ValidatorOnCheated(object sender, EventArgs e)
    {
        _logger.LogInformation("Попытка жульничества");
    }

    private void ValidatorOnDisabled(object sender, EventArgs e)
    {
        _logger.LogInformation("Устройство заблокировано");
    }

    /// <summary>
    /// Writes the log message and the event in the same order: a note in the stacker first, then a
    /// note in the validator. Then it resets and disables the validator and registers its part and
    /// serial numbers again through a resolved device manager. A validator exception raises all
    /// device errors.
    /// </summary>
    private void ValidatorOnPowerUp(object sender, PowerUpEventArgs e)
    {
        var messageBuilder = new StringBuilder("Питание восстановлено. ");

        if (e.BillInStacker) messageBuilder.Append("Купюра в кассете");
        if (e.BillInValidator) messageBuilder.Append("Купюра в механизме купюроприемника");

        _logger.LogInformation(messageBuilder.ToString());

        var deviceParams = string.Empty;
        if (e.BillInStacker)
        {
            deviceParams += "Bill in stacker";
        }

        if (e.BillInValidator)
        {
            deviceParams += "Bill in validator";
        }

        _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.ValidatorPowerFailed, deviceParams)).WaitTask();


        try
        {
            Validator.Reset();
            Validator.Disable();

            var validatorPartNumber = Validator.PartNumber;
            var validatorSerialNumber = Validator.SerialNumber;

            _logger.LogInformation("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}",
                Validator.PartNumber, Validator.SerialNumber, Validator.PortName);

            var dbKioskDeviceManager = DependencyManager.Resolve<IDBKioskDeviceManager>();

            dbKioskDeviceManager.AddToKioskDevices(DeviceType.CashValidator,
                validatorPartNumber, validatorSerialNumber, string.Empty, false, Validator.ExtraParams);
        }
        catch (ValidatorException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);

            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

            _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady)).WaitTask();
        }
    }

    private void ValidatorOnPause(object sender, EventArgs e)
    {
        _logger.LogInformation("Пауза в работе");
    }

    /// <summary>
    /// The failure code appears in hex in both the log and the event, next to the validator's
    /// description of it.
    /// </summary>
    private void ValidatorOnFailure(object sender, FailureEventArgs e)
    {
        _logger.LogInformation("Код ошибки: 0x{0:X2} ({1})",
            Convert.ToByte(e.ValidatorFailureCode), Validator.GetFailureCodeDescr(e.ValidatorFailureCode));

        SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

        _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventValidatorErrorDefined,
                $"0x{Convert.ToByte(e.ValidatorFailureCode):X2}.{Validator.GetFailureCodeDescr(e.ValidatorFailureCode)}"))
            .WaitTask();
    }


    /// <summary>
    /// Opens the service menu unless a cash-desk skin is active. If the last opened cassette still
    /// holds notes, a server error and a communication error are raised and the cassette id goes
    /// into the event. The cassette-limit flag is cleared before all device errors are set.
    /// </summary>
    private void ValidatorOnCassetteRemoved(object sender, EventArgs e)
    {
        _logger.LogInformation("Кассета снята");

        if (!IsCashDeskSkin) _uIManager.ShowServiceMenu();

        var cassette = _mediator.Send(new GetLastOpenedCassette()).WaitTask();
        string cassetteInfo = null;
        if (cassette != null)
        {
            IsCassettedRemoved = true;
            if (cassette.Bills.Count > 0)
            {
                HasDeviceCommunicationError = true;
                SetErrorType(PR_ERROR_TYPE.PR_ERROR_SERVER, true);
                cassetteInfo = cassette.Id.ToString();
            }
        }

        SetErrorType(PR_ERROR_TYPE.PR_ERROR_LIMIT, false);
        SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

        _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventValidatorCassetteRemoved, cassetteInfo))
            .WaitTask();
    }

    /// <summary>
    /// Raising the limit flag after the device bits lets SetErrorType notice the first appearance
    /// of the limit and force-close an active session.
    /// </summary>
    private void ValidatorOnCassetteFull(object sender, EventArgs e)
    {
        _logger.LogInformation("Кассета заполнена");

        SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);
        SetErrorType(PR_ERROR_TYPE.PR_ERROR_LIMIT, true);

        _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventValidatorCassetteFull))
            .WaitTask();
    }

    private void ValidatorOnBusy(object sender, BusyEventArgs e)
    {
        _logger.LogInformation("Устройство занято и будет готово через {0} мс", e.MilliSec);

        _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventValidatorBusy, $"{e.MilliSec} мс"))
            .WaitTask();
    }

    /// <summary>
    /// A jam in the validator and a jam in the cassette are logged separately, so one event can
    /// produce both entries.
    /// </summary>
    private void ValidatorOnBillJammed(object sender, BillJammedEventArgs e)
    {
        SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

        if (e.InValidator)
        {
            _logger.LogInformation("Купюра зажевана в механизме купюроприемника");
            _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.JamInValidator)).WaitTask();
        }

        if (e.InCassette)
        {
            _logger.LogInformation("Купюра зажевана в кассете");
            _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.JamInCassette)).WaitTask();
        }
    }

    /// <summary>
    /// A value in State means the validator is blocked and every device bit is set. A null value
    /// means it was released, and the bits are cleared.
    /// </summary>
    private void ValidatorOnVlaidatorBlocked(object sender, VlaidatorBlockedEventArgs e)
    {
        if (e.State.HasValue)
        {
            _logger.LogWarning($"Валідатор заблоковано BlockedState:{e.State}.");
            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);
            _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.ValidatorLockedFail, $"LockedState:{e.State}")).WaitTask();
        }
        else
        {
            _logger.LogWarning($"Валідатор розблоковано BlockedState:{e.State}.");
            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, false);
            _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.ValidatorUnlockFail)).WaitTask();
        }
    }

    private void OnBillTransferedToStacker(object sender, BillTransferedToStackerEventArgs e)
    {
    }

    /// <summary>
    /// The event arguments may be null, and then the message is empty.
    /// </summary>
    private void ValidatorOnValidatorError(object sender, ValidatorErrorEventArgs e)
    {
        _logger.LogInformation("Помилка купюроприймача. " + e?.Message);

        _mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventValidatorError, e?.Message)).WaitTask();
    }

    private void ValidatorOnNoteHeldInBezel(object sender, NoteHeldInBezelEventArgs e)
    {
        _logger.LogInformation($"Купюра номіналом {e.Denomination} {e.ValidatorCurrency}) в безелі купюроприймача.");
    }

    private void ValidatorOnBillDispensed(object sender, DispensingBillEventArgs e)
    {
    }

    private void ValidatorOnBillDispensing(object sender, DispensingBillEventArgs e)
    {
    }


    private void ValidatorOnNoteStored(object sender, EventArgs e)
    {
    }

    private void ValidatorOnErrorDuringPayout(object sender, ErrorDuringPayoutEventArgs e)
    {
    }

    private void ValidatorOnSmartEmptied(object sender, DispensingBillEventArgs e)
    {
    }

    private void ValidatorHopperJammed(object sender, DispensingBillEventArgs e)
    {
    }

    private void ValidatorPayoutHalted(object sender, DispensingBillEventArgs e)
    {
    }

    private void ValidatorOnResetedEvent(object sender, EventArgs e)
    {
    }


    #endregion Обработчики событий валидатора

    /// <summary>
    /// With no change service yet, or when the current payment takes its maximum without
    /// confirmation, the change-service window is shown. The exception is such a payment without
    /// UserMoneyCash, which gets the limit message. When a change service already exists, the note
    /// is returned and an info message is shown.
    /// </summary>
    private void ShowAdditionalService()
    {
        var currenveldeNix = _clienveldeNixsContext.CurrentItem;

        var containsChangeService = _clienveldeNixsContext.ContainsChangeService;
        if (!containsChangeService || (containsChangeService && currenveldeNix.UseMaxWithoutClientConfirmation))
        {
            if (currenveldeNix.UseMaxWithoutClientConfirmation)
            {
                if (!currenveldeNix.UserMoneyCash.HasValue)
                {
                    ShowExceededMaxNonIdentifiedSumMessageBox();
                    return;
                }
            }

            _logger.LogInformation("Відображення вікна вибору здачі");
            _uIManager.ShowChangeServiceSelection();
        }
        else
        {
            _logger.LogInformation("Повернення банкноти");
            Validator.ReturnBill();
            _uIManager.ShowInfoMessageBox(2365, 10, true);
        }
    }

    private void ShowExceededMaxNonIdentifiedSumMessageBox()
    {
        _logger.LogInformation("Відображення вікна про перевищення ліміту ClientMaxNonIdentifiedSum");

        _uIManager.ShowExceededMaxNonIdentifiedSumMessageBox();
    }

    /// <summary>
    /// Validator events are written only when no page is known or the start or default page is
    /// showing. The send is not awaited, and only exceptions thrown synchronously are logged.
    /// </summary>
    private void AddEventValidatorEvent(EventCode code, string data = null)
    {
        try
        {
            if (String.IsNullOrEmpty(_uIManager?.CurrentPageStr) || _uIManager.IsStartOrDefaultPage)
            {
                _mediator?.Send(new AddEventLogSafe(EventSource.EsSystem, code, data), Token);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Denomination of the note now in escrow. It is cleared when a note is returned or rejected.
    /// </summary>
    private System.Nullable<ulong> _escrowBill;

    /// <summary>
    /// The returned task is discarded, so the validator event thread does not wait for the
    /// database.
    /// </summary>
    private void AddReturnBillToHistory(int? bill = null) => AddReturnBillToHistoryAsync(bill);

    private readonly SemaphoreSlim _saveReturnBillHistorySemaphore = new(1, 1);
    /// <summary>
    /// Does nothing unless the kiosk property behind SaveReturnBillHistory is true. It waits up to
    /// 30 seconds for the semaphore and otherwise drops the record. It records the open cassette,
    /// the current payment and the denomination, taking it from escrow when none is given. All
    /// errors are logged.
    /// </summary>
    private async Task AddReturnBillToHistoryAsync(int? bill = null, CancellationToken token = default)
    {
        if (!SaveReturnBillHistory)
            return;

        var gotLock = await _saveReturnBillHistorySemaphore.WaitAsync(TimeSpan.FromSeconds(30), Token);
        if (!gotLock)
        {
            return;
        }

        try
        {
            // дозволяємо не частіше, ніж раз в 1.5 секунди
            if (_lastSaveBillsHistory > DateTime.Now)
                return;

            // Example: a return at 0 s is saved, one at 1.0 s is dropped, and one at 1.6 s is
            // saved. The early return above is inside try, so the semaphore is still released.
            _lastSaveBillsHistory = DateTime.Now.AddMilliseconds(_saveBillsHistoryInterval);

            bill ??= (int?)_escrowBill;
            var cassetteId = await _mediator.Send(new GetLastOpenCassetteId(), Token);

            _logger.LogInformation("Додавання повернутої банкноти (номінал: " + (bill?.ToString() ?? "unknown") + ") в БД.");
            await _billsReturnHistoryManager.AddReturnBillToHistoryAsync(
                cassetteId,
                CurrenveldeNix.PaymentId,
                bill,
                null,
                Token);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Помилка при додаванні повернутої банкноти (номінал: " + (bill?.ToString() ?? "unknown") + ") в БД");
        }
        finally
        {
            _saveReturnBillHistorySemaphore.Release();
        }
    }

    /// <summary>
    /// Only NullReferenceException becomes false; any other exception reaches the caller.
    /// </summary>
    public async Task<bool> SendPaymentNotification(PaymentNotification paymentNotification)
    {
        try
        {
            _logger.LogInformation($"Відправка Notification платежу PayId:{paymentNotification.PayId}, NotifyBy:{paymentNotification.NotifyBy}, Recipient:{paymentNotification.Recipient}.");

            await _mediator.Send(new CreatePaymentNotification(paymentNotification));

            return true;
        }
        catch (NullReferenceException ex)
        {
            _logger.LogError(ex.Message, ex);
            return false;
        }
    }

    #region IHostedService

    /// <summary>
    /// StateError is raised first, so the UI shows the module as not ready during startup. Payments
    /// left open from an earlier run are closed; a database failure raises the SQL error and aborts
    /// the start. Then the validator is opened from the stored type and port, falling back to
    /// UNDEFINED and "-1". The printer search starts in the background, and Initialized is raised
    /// before it finishes.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Инициализация модуля...");

        try
        {
            OnStateError();

            var count = await _mediator.Send(new CloseAllPayments(), cancellationToken);
            if (count > 0) _logger.LogInformation("Закрыто {0} ранее открытых платежей", count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_SQL, true);
            return;
        }

        StateChanged += PaymentsReceiverStateChanged;

        var lastDeviceName = await _dbSettingsConfig.GetConfigValueAsync(KioskConfigParameters.DeviceName, cancellationToken);
        var comPort = await _dbSettingsConfig.GetConfigValueAsync(KioskConfigParametersHelper.GetConfigParameter(DeviceType.CashValidator, KioskConfigParameters.DevicePort), cancellationToken);

        if (string.IsNullOrEmpty(lastDeviceName))
        {
            lastDeviceName = Validators.UNDEFINED.ToString();
        }

        if (string.IsNullOrEmpty(comPort))
        {
            comPort = "-1";
        }

        var device = (Validators)Enum.Parse(typeof(Validators), lastDeviceName);

        await InitializeValidator(device, comPort, 600);

        if (_printerFactory != null) _printerFactory.SearchEnded += OnPrinterSearchEnded;

        SearchPrinters();

        OnInitialized();

        _logger.LogInformation("Инициализация модуля выполнена");
    }

    /// <summary>
    /// Only detaches itself, so the handler runs for a single search.
    /// </summary>
    private void OnPrinterSearchEnded(object sender, EventArgs e)
    {
        if (_printerFactory != null) _printerFactory.SearchEnded -= OnPrinterSearchEnded;
    }

    /// <summary>
    /// Blocks the calling thread while a requisites check runs and while a note is moving, then
    /// closes an active session normally. After that it closes the validator and the printers and
    /// resets the state and the error flags to their starting values. Last, it cancels Token and
    /// disposes the history semaphore. Errors are logged and never rethrown.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Деинициализация модуля...");

        try
        {
            if (State == PrState.PR_CHECKING)
            {
                _logger.LogInformation("...ожидаем завершения валидации реквизитов...");

                while (State == PrState.PR_CHECKING)
                {
                    Thread.Sleep(1000);
                }
            }

            if (State == PrState.PR_BUSY)
            {
                while (Validator.IsReceivingMoney)
                {
                    _logger.LogInformation("...ожидаем завершения принятия(возврата) купюры...");
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                _logger.LogInformation("...закрываем открытый платеж...");
                await CompleteReceiveAsync(cancellationToken, force: false);
            }

            try
            {
                if (Validator != null)
                {
                    _logger.LogInformation("...деинициализируем купюрник...");
                    Validator.Close();
                    UnsubscribeFromValidatorEvents(Validator);
                }
            }
            catch (ValidatorException ex)
            {
                _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);

                SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);

                await _mediator.Send(new
                    AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady),
                    cancellationToken);
            }

            if (_printerFactory != null) _printerFactory.SearchEnded -= OnPrinterSearchEnded;

            await ClearPrinters(cancellationToken);
            try
            {
                if (Printers.Count > 1 && Printers[1] != null)
                {
                    _logger.LogInformation("...деинициализируем принтер 2...");
                    _ = ThreadPool.QueueUserWorkItem(w => Printers[1].Close());
                }
            }
            catch (PrinterException ex)
            {
                _logger.LogError("{0}. Статус: {1}", ex.Message, ex.StatusCode);

                await _mediator.Send(new
                        AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterDriverException),
                    cancellationToken);
            }

            // Writes the enum's zero value straight to the field, so no StateChanged is raised.
            _state = 0;
            _errorType = PR_ERROR_TYPE.PR_ERROR_VALIDATOR | PR_ERROR_TYPE.PR_ERROR_NETWORK | PR_ERROR_TYPE.PR_ERROR_SERVER | PR_ERROR_TYPE.PR_ERROR_PAYMENTS;

            _cts.Cancel();
            _cts.Dispose();

            _saveReturnBillHistorySemaphore.Dispose();

            _logger.LogInformation("Деинициализация модуля выполнена");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    #endregion IHostedService

    #region PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion PropertyChanged

    /// <summary>
    /// Read from the kiosk properties on each call, false when the property is missing.
    /// </summary>
    public bool SaveReturnBillHistory => _kioskPropertyProvider.GetBool(KioskPropertyKeys.ReceiverNotTakeMoney, false);

    public bool IsCassettedRemoved
    {
        get => _isCassetteRemoved;
        set
        {
            _isCassetteRemoved = value;
            OnPropertyChanged(nameof(IsCassettedRemoved));
        }
    }

    /// <summary>
    /// After the command is sent, the module moves to PR_CASHBOX_DROP unless another state is
    /// given.
    /// </summary>
    public bool MoveAllBillsFromPayoutToStacker(out string error, PrState prState = PrState.PR_CASHBOX_DROP)
    {
        return MoveAllBillsFromPayoutToStackerInternal(() => { SetState(prState); }, out error);
    }

    /// <summary>
    /// Sends the empty command and then raises the payout-in-progress flag, which keeps
    /// SetErrorType from raising StateIdle. If the command throws, neither the flag nor the new
    /// state is set, and a user-facing error text is returned with false.
    /// </summary>
    private bool MoveAllBillsFromPayoutToStackerInternal(Action successSendCommand, out string error)
    {
        error = string.Empty;

        try
        {
            LastCashboxPayoutOperationData.Clear();

            Validator.EnablePayout();

            Validator.SmartEmpty();
            _logger.LogInformation("Почали переміщення всіх банкнот з модулю видачі в в стекер.");

            SetErrorType(PR_ERROR_TYPE.PR_ERROR_PAYOUT_IN_PROGRESS, true);

            successSendCommand?.Invoke();

            return true;
        }
        catch (Exception e)
        {
            error = "Проведення повної інкасації неможливе.";
            _logger.LogError(error + " " + e.Message, e);

            return false;
        }
    }

    /// <summary>
    /// Used as a non-blocking try-lock: a second caller sees it unset and leaves at once.
    /// </summary>
    private static readonly AutoResetEvent _validatorReInitializationLock = new(true);

    /// <summary>
    /// Обновление информации в каком виде необходимо будет произвести выплату
    /// </summary>
    public void UpdatePayoutAvailableBills()
    {
        try
        {
            if (!(Validator?.IsPayout ?? false) || (Validator?.IsReceivingMoney ?? true))
                return;

            var payoutAvailableBills = new Dictionary<int, int>();

            var response = Policy
                .HandleResult<bool>(x => !x)
                .WaitAndRetry(
                    new[]
                    {
                    TimeSpan.FromSeconds(0),// для першої спроби (0 секунд)
			        TimeSpan.FromSeconds(5)// твердий проміжок для наступних спроб (5 секунд)
                    },
                    (exception, timeSpan, retryCount, context) =>
                    {
                        _logger.LogWarning($"Повторна спроба UpdatePayoutAvailableBills #{retryCount}. Затримка: {timeSpan.TotalSeconds} секунд.");
                    }
                ).Execute(() =>
                {
                    try
                    {
                        CanPayout = GetPayoutAvailableBills(out payoutAvailableBills, true) != 0;

                        PayoutAvailableBills = payoutAvailableBills;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message);
                        return false;
                    }

                    return true;
                });

            PayoutAvailableBills = payoutAvailableBills;
        }
        catch (ValidatorException ex)
        {
            _logger.LogError(ex.Message ?? "", ex);

            ValidatorReInitialization();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message ?? "", ex);

            CanPayout = true;
        }
    }

    /// <summary>
    /// Concurrent calls return at once, and calls within five minutes of the last success are
    /// skipped. The timestamp is updated only after ReInitialization returns without throwing, and
    /// the lock is released even when it throws.
    /// </summary>
    public void ValidatorReInitialization()
    {
        if (!_validatorReInitializationLock.WaitOne(0))
            return;

        bool isError = false;

        try
        {
            if (_lastValidatorReInitialization.AddMinutes(5) > DateTime.Now)
            {
                _logger.LogInformation($"Час від моменту останньої реінііціалізації купюприймача менше 5 хв тому ({_lastValidatorReInitialization:HH:mm:ss}).");
                return;
            }

            _logger.LogInformation("Реінііціалізація купюприймача.");

            isError = Validator.ReInitialization();

            _logger.LogInformation("Реінііціалізація купюприймача завершена.");

            _lastValidatorReInitialization = DateTime.Now;
        }
        finally
        {
            _validatorReInitializationLock.Set();
        }
    }

    /// <summary>
    /// Keys are denominations and values are note counts, so the sum is the stored value. Example:
    /// {100: 3, 500: 2} gives 1300. On error the dictionary is empty and 0 is returned, unless
    /// throwExeption asks for the error to be rethrown.
    /// </summary>
    public decimal GetPayoutAvailableBills(out Dictionary<int, int> denominations, bool throwExeption = false)
    {
        denominations = new Dictionary<int, int>();
        try
        {
            denominations = Validator.GetAllLevelsNote();

            return denominations.Sum(x => x.Key * x.Value);
        }
        catch (Exception ex)
        {
            _logger.LogError("Помилка під час отримання покупюрки!");
            if (throwExeption) throw ex;
            _logger.Error(ex, ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Moving to PR_CHECKING records the previous state, so the end of the check can restore an
    /// active session.
    /// </summary>
    public Task Handle(RequisitesValidationStartedNotification notification, CancellationToken cancellationToken)
    {
        SetState(PrState.PR_CHECKING);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Republishes as ValidationStateEndedNotification, which this class also handles.
    /// </summary>
    public async Task Handle(RequisitesValidationFinishedNotification notification, CancellationToken cancellationToken)
    {
        await _mediator.Publish(new ValidationStateEndedNotification(), cancellationToken);
    }

    /// <summary>
    /// A check that interrupted an active session returns to PR_BUSY, and any other check returns
    /// to PR_WAIT. Outside PR_CHECKING nothing changes.
    /// </summary>
    public Task Handle(ValidationStateEndedNotification notification, CancellationToken cancellationToken)
    {
        PrState? newState = null;
        if (State == PrState.PR_CHECKING && _lastState == PrState.PR_BUSY)
        {
            newState = PrState.PR_BUSY;
        }
        else if (State == PrState.PR_CHECKING)
        {
            newState = PrState.PR_WAIT;
        }

        if (newState.HasValue)
        {
            SetState(newState.Value);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each module clears only its own flag. Database errors are not cleared here.
    /// </summary>
    public Task Handle(Common.Notifications.EnableReceivePayments notification, CancellationToken cancellationToken)
    {
        if (notification.ModuleType == NotificationModuleType.Network)
        {
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_NETWORK, false);
        }
        else if (notification.ModuleType == NotificationModuleType.Server)
        {
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_SERVER, false);
        }
        else if (notification.ModuleType == NotificationModuleType.Payments)
        {
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_PAYMENTS, false);
        }

        return Task.CompletedTask;
    }

    public Task Handle(Common.Notifications.DisableReceivePayments notification, CancellationToken cancellationToken)
    {
        if (notification.ModuleType == NotificationModuleType.Network)
        {
            _logger.LogWarning("Продолжительное отсутствие сетевого соединения");
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_NETWORK, true);
        }
        else if (notification.ModuleType == NotificationModuleType.Server)
        {
            _logger.LogWarning("Количество неудачных попыток подключений к серверу превысило максимально допустимое значение");
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_SERVER, true);
        }
        else if (notification.ModuleType == NotificationModuleType.Payments)
        {
            _logger.LogWarning("Количество неотправленных платежей превысило максимально допустимое значение");
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_PAYMENTS, true);
        }
        else if (notification.ModuleType == NotificationModuleType.Database)
        {
            _logger.LogWarning("База данных повреждена");
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_DATABASE, true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Undefined and Error raise the printer flag only when a printer is required, while Normal
    /// always clears it. In the Error state, an open cover, the paper-end sensor bit and each
    /// decided error-type bit are logged as separate printer events.
    /// </summary>
    private async Task PrinterOnStateChangedAsync(object? sender, EventArgs e)
    {
        var printer = sender as IPrinter;
        if (printer == null)
        {
            return;
        }

        _logger.LogInformation($"PrinterOnStateChangedAsync {printer.PrinterState}");

        switch (printer.PrinterState)
        {
            case PrinterState.Undefined:
                _logger.LogInformation("Состояние принтер не определено");
                if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);
                await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterNotFound));
                break;

            case PrinterState.Normal:
                _logger.LogInformation("Принтер готов к печати");
                SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, false);
                await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterNormalState));
                break;

            case PrinterState.Error:
                _logger.LogInformation("Принтер не готов к печати");
                if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);

                if (printer.CoverState == CoverState.Open)
                {
                    await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.OpenedCover));
                }

                if (((int)printer.PaperSensorState & (int)PaperSensorState.End) > 0)
                {
                    await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterPaperQuit));
                }

                if (printer.ErrorType != PrinterErrorType.NotDecidedYet)
                {
                    if ((printer.ErrorType & PrinterErrorType.CuttingError) > 0)
                    {
                        await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterCuttingError));
                    }

                    if ((printer.ErrorType & PrinterErrorType.FatalError) > 0)
                    {
                        await _mediator.Send(new AddEventLog(EventSource.EsPrinter,
                            EventCode.PrinterFatalError));
                    }

                    if ((printer.ErrorType & PrinterErrorType.CutterOverheat) > 0)
                    {
                        await _mediator.Send(new AddEventLog(EventSource.EsPrinter,
                            EventCode.ClosedCover));
                    }

                    if ((printer.ErrorType & PrinterErrorType.LowVoltage) > 0)
                    {
                        await _mediator.Send(new AddEventLog(EventSource.EsPrinter,
                            EventCode.EventPrinterLowVoltage));
                    }
                }

                break;
        }
    }

    /// <summary>
    /// The sensor value is a bit set, so one change can log several lines.
    /// </summary>
    private void PrinterOnPaperSensorStateChanged(object? sender, EventArgs e)
    {
        var printer = sender as IPrinter;
        if (printer == null)
        {
            return;
        }

        if (((int)printer.PaperSensorState & (int)PaperSensorState.InPresenter) > 0)
        {
            _logger.LogInformation("Бумага в презентере");
        }

        if (((int)printer.PaperSensorState & (int)PaperSensorState.End) > 0)
        {
            _logger.LogInformation("Закончилась бумага");
        }

        if (((int)printer.PaperSensorState & (int)PaperSensorState.NearEnd) > 0)
        {
            _logger.LogInformation("Заканчивается бумага");
        }
    }

    private void PrinterOnPaperFeed(object? sender, EventArgs e)
    {
        _logger.LogInformation("Подача бумаги");
    }

    /// <summary>
    /// Logs the error code in hex together with the printer's description, stores the description
    /// in the event log and raises the printer flag unless the kiosk works without a printer.
    /// </summary>
    private async Task PrinterOnErrorAsync(object? sender, EventArgs e)
    {
        var printer = sender as IPrinter;
        if (printer == null)
        {
            return;
        }

        _logger.LogInformation("Ошибка принтера. Тип ошибки: 0x{0:X2} ({1})",
            Convert.ToByte(printer.ErrorType), printer.ErrorTypeDescription);

        await _mediator.Send(new AddEventLog(EventSource.EsPrinter, EventCode.EventPrinterDriverException,
                printer.ErrorTypeDescription));

        if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PR_ERROR_PRINTER, true);
    }

    private void PrinterOnCoverStateChanged(object? sender, EventArgs e)
    {
        var printer = sender as IPrinter;
        if (printer == null)
        {
            return;
        }

        switch (printer.CoverState)
        {
            case CoverState.Closed:
                _logger.LogInformation("Крышка принтера закрыта");
                break;

            case CoverState.Open:
                _logger.LogInformation("Крышка принтера открыта");
                break;
        }
    }

    #region CoinsBillsValidator

    /// <summary>
    /// Static, so escrow decisions across all instances are made one at a time.
    /// </summary>
    private static readonly object BillLocker = new object();

    /// <summary>
    /// Entered and exited around the booking of each stacked note in OnBillStacked.
    /// </summary>
    private static readonly QueuedLock StackBillLocker = new QueuedLock();

    private static readonly SemaphoreSlim _completeReceiveSemaphore = new SemaphoreSlim(1, 1);

    #endregion

    #region BillsManager

    private IDBBillsManager billsManager;

    /// <summary>
    /// Resolved from the dependency container on first access and cached afterwards.
    /// </summary>
    public IDBBillsManager BillsManager => billsManager ??= DependencyManager.Resolve<IDBBillsManager>();

    /// <summary>
    /// Notes rejected since the last stacked note; stored with that note's AddBill and then reset
    /// to zero.
    /// </summary>
    public int UnsuccessfulTries { get; set; }

    #endregion

    #region Cassete
    private readonly SemaphoreSlim _cassetteSemaphore = new(1, 1);
    #endregion

    /// <summary>
    /// Waits up to 15 seconds for the cassette semaphore and returns id 0 when it cannot get it. An
    /// open cassette is returned as it is. Without one, and with a known terminal id, a new
    /// cassette is opened; the limit flag is cleared only when asked, and the result carries that
    /// choice. Without a terminal id the result is id 0.
    /// </summary>
    public async Task<CassetteResult> TryInstallNewCassetteAsync(bool clearErrorByDefault = true)
    {
        var gotCassetteLock = await _cassetteSemaphore.WaitAsync(TimeSpan.FromSeconds(15));

        if (!gotCassetteLock)
        {
            _logger.LogWarning("Не вдалося отримати доступ до семафора протягом 10 секунд");
            return new CassetteResult(0);
        }

        try
        {
            long cassetteId = await _mediator.Send(new GetLastOpenCassetteId());

            if (cassetteId == 0)
            {
                if (_terminalIdAccessor.TerminalId.HasValue)
                {
                    //создание новой кассеты и отправка ид в БД
                    cassetteId = _uniqueIdGenerator.GenerateId();
                    await _mediator.Send(new OpenCassette(cassetteId));
                    _logger.LogInformation("Новая кассета #{0} установлена", cassetteId);
                    if (clearErrorByDefault)
                        SetErrorType(PR_ERROR_TYPE.PR_ERROR_LIMIT, false, true);
                    return new CassetteResult(cassetteId, clearErrorByDefault);
                }
            }

            return new CassetteResult(cassetteId);
        }
        finally
        {
            _cassetteSemaphore.Release();
        }
    }

    /// <summary>
    /// Blocking wrapper called from the validator's Idling handler.
    /// </summary>
    public void TryInstallNewCassette()
    {
        TryInstallNewCassetteAsync().WaitTask();
    }

    /// <summary>
    /// Set means no note is being stacked. Callers can wait on it through BillStackingHandle.
    /// </summary>
    private readonly ManualResetEvent billStackingAllowEvent = new ManualResetEvent(true);

    public WaitHandle BillStackingHandle => billStackingAllowEvent;

    public bool IsBillStackingInProgress => !billStackingAllowEvent.WaitOne(0);

    public bool InCompleteReceiveEvent => !_completeReceiveEvent.Wait(0);

    /// <summary>
    /// Makes sure a cassette exists without clearing the limit flag, and resets the
    /// cassette-removed mark. A validator in FAILURE is reported through a synthetic failure event
    /// with code NFC. Otherwise a power-up event with any BNF state is logged and the device bits
    /// are cleared. An active session is enabled again, and this call blocks until that finishes.
    /// </summary>
    private void OnValidatorInitializing(object sender, EventArgs e)
    {
        _logger.LogInformation("Инициализация устройства");

        if (_terminalIdAccessor.TerminalId.HasValue)
        {
            var cassette = TryInstallNewCassetteAsync(false).WaitTask();
            if (cassette.CassetteId != 0)
            {
                if (IsCassettedRemoved)
                {
                    _logger.LogInformation("Предыдущая кассета #{0} установлена", cassette.CassetteId);
                    IsCassettedRemoved = false;
                }
            }

            if (IsCassettedRemoved)
            {
                _logger.LogInformation("Стекер купюроприймача не знятий!");
                IsCassettedRemoved = false;
            }
        }

        if (Validator.CurrentState == ValidatorState.FAILURE)
        {
            _logger.LogWarning("Аппаратный сбой устройства");

            ValidatorOnFailure(null, new FailureEventArgs(ValidatorFailureCode.NFC));
        }
        else
        {
            var bnfState = Validator.BNFState;
            string bnfInfo = null;
            if (bnfState != ValidatorBNFState.BNF_NONE)
            {
                bnfInfo = $"BNF_State={bnfState};";
            }

            _mediator.Send(new
                AddEventLog(EventSource.EsSystem, EventCode.EventValidatorPowerUp, bnfInfo)).WaitTask();

            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, false);
        }

        _logger.LogInformation("Инициализация устройства окончена");

        if (_state == PrState.PR_BUSY)
        {
            EnableReceiveAsync(Token).WaitTask();
        }
    }

    /// <summary>
    /// Every idle event makes sure a cassette is open, clears a cassette-full condition, offers
    /// payment when allowed and raises ValidatorIdle. While a close is running the validator is
    /// disabled, so no new note can enter.
    /// </summary>
    private void OnValidatorIdle(object sender, EventArgs e)
    {
        _logger.LogInformation("Режим ожидания");
        TryInstallNewCassette();
        UnsetCassettFull();
        if (IsPaymentAllowed)
        {
            OnPaymentAllowed();
        }

        OnValidatorIdle();

        if (!_completeReceiveEvent.Wait(0))
        {
            _logger.LogWarning("Модуль в процесі закриття платежів, приймання банкнот не дозволено. Валідатор буде переведено в Disabled.");

            try
            {
                Validator.Disable();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return;
        }
    }

    /// <summary>
    /// Acts only when the limit flag is set. It clears the device bits first, which also drops the
    /// validator error, and then clears the limit.
    /// </summary>
    private void UnsetCassettFull()
    {
        if (_errorType.HasFlag(PR_ERROR_TYPE.PR_ERROR_LIMIT))
        {
            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, false);
            SetErrorType(PR_ERROR_TYPE.PR_ERROR_LIMIT, false, true);
        }
    }
    private void OnValidatorAcceptingBill(object sender, EventArgs e)
    {
        _logger.LogInformation("Купюра принята и проверяется");
        OnValidatorBusy();
    }

    /// <summary>
    /// Decides whether the escrowed note is stacked or returned. Nothing is decided in the service
    /// menu or without a terminal id. The checks under BillLocker come in order: allowed
    /// denomination, valid requisites, active session, matching currency and minimum first note.
    /// Then come the projected cap for open-amount services and the fit across all payments; only a
    /// note that passes all of them is stacked.
    /// </summary>
    private void OnValidatorEscrowBill(object sender, EscrowBillEventArgs e)
    {
        _escrowBill = e.Denomination;

        AddEventValidatorEvent(EventCode.EventValidatorBillEscrowed, $"denom={e.Denomination};curr={e.ValidatorCurrency};");

        OnValidatorBusy();
        _logger.LogInformation("Купюра номиналом {0} прошла проверку. Валюта: {1}",
            e.Denomination, e.ValidatorCurrency);

        if (_serviceMenuActive || !_terminalIdAccessor.TerminalId.HasValue)
        {
            return;
        }

        try
        {
            lock (BillLocker)
            {
                if (InWaitClosePayments && Validator.ValidatorType == Validators.CashFlowBNF && Validator.HasBNF)
                {
                    try
                    {
                        _logger.LogInformation("ReturnBill по причні InWaitClosePayments (OnlyOneBillForChange).");
                        Validator.ReturnBill();

                        _logger.LogInformation("Disable Validator по причні InWaitClosePayments (OnlyOneBillForChange).");
                        Validator.Disable();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }

                // Kept before any check, so ChangeAmount reflects this note even if it is later
                // returned.
                CurrentDenomination = e.Denomination;

                var denomination = Convert.ToInt32(e.Denomination);

                if (BillsManager != null && !BillsManager.CanAcceptBill(denomination))
                {
                    _logger.LogInformation("Прием купюр номиналом {0} запрещен", denomination);
                    Validator.ReturnBill();
                    OnBillIncorrect(denomination);
                    return;
                }

                // Falls back to the first payment that still has room when the context has no
                // current item.
                var currenveldeNix = _clienveldeNixsContext.CurrentItem ?? _clienveldeNixsContext.ClienveldeNixs.FirstOrDefault(x => x.MaxPossibleCash != 0);

                var clientService = currenveldeNix;

                // Нельзя принимать купюры на терминале, услуга которого не прошла validateRequisites
                if (!clientService.IsRequisitesValid)
                {
                    _logger.LogInformation("Купюра не будет принята, так как сервис не прошел валидацию");
                    Validator.ReturnBill();
                    return;
                }

                // Модуль не в режиме приема купюр
                if (_state != PrState.PR_BUSY)
                {
                    _logger.LogInformation("Модуль не готов к приему купюр. Купюра будет возвращена");
                    Validator.ReturnBill();
                    return;
                }

                // Проверяем валюту сервиса
                if (Convert.ToInt32(e.ValidatorCurrency) != clientService.CurrencyId)
                {
                    _logger.LogInformation("Валюта не совпадает. Купюра будет возвращена");
                    Validator.ReturnBill();
                    return;
                }

                // Является ли эта купюра первой? Если да, то она должна быть >= чем MinFirstBill
                if (!clientService.PaymentDate.HasValue)
                {

                    if (clientService.MinFirstBill.HasValue)
                    {
                        if (Convert.ToInt32(e.Denomination) < clientService.MinFirstBill.Value)
                        {
                            _logger.LogInformation(
                                "Номинал первой купюры должен быть не менее {0}. Купюра будет возвращена",
                                clientService.MinFirstBill.Value);
                            Validator.ReturnBill();

                            OnFirstBillIncorrect(clientService.MinFirstBill.Value);
                            return;
                        }
                    }
                }

                // Нужно предвидеть долю купюры в комиссии фиксированного и делейного платежа
                var postTotalCash = clientService.TotalCashSum + e.Denomination;
                var postTotalPaySum = postTotalCash >= clientService.MaxPossibleCash
                    ? clientService.PayMax
                    : postTotalCash;

                var postTotalComm = clientService.GetCommissionByPaySum(postTotalPaySum, true);

                var overCashSum = postTotalCash - postTotalComm;

                // Проверка на верхний предел оплаты
                if (clientService.ServicePayMax.HasValue)
                {
                    if (!clientService.UserMoneyInput.HasValue)
                    {
                        if (clientService.IsVerified && overCashSum > clientService.VerificationMaxPossibleCash)
                        {
                            _logger.LogInformation(
                                "Сумма к оплате превысила максимально допустимую по группе. Купюра будет возвращена");
                            Validator.ReturnBill();

                            OnPaymentAmountExceeded(clientService.VerificationMaxPossibleCash,
                                clientService);

                            return;
                        }

                        if (overCashSum > clientService.ServicePayMax.Value)
                        {
                            // When ValidatorOnAllContainService returns false it has already
                            // handled the note. When the note fits the session but exceeds this
                            // service's cap, it is still returned.
                            if (!ValidatorOnAllContainService(e.Denomination))
                            {
                                return;
                            }
                            else
                            {
                                _logger.LogInformation(
                                    "Сумма к оплате превысила максимально допустимую. Купюра будет возвращена");
                                Validator.ReturnBill();

                                OnPaymentAmountExceeded(clientService.ServicePayMax.Value,
                                    clientService);

                                return;
                            }
                        }
                    }
                }

                if (!ValidatorOnAllContainService(e.Denomination))
                {
                    return;
                }

                // OnBillStacked books the note after the validator reports that it was stacked.
                Validator.StackBill();
            }
        }
        catch (ValidatorException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
            SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_ALL, true);
            _mediator.Send(new
                    AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady))
                .WaitTask();
        }

    }
}
