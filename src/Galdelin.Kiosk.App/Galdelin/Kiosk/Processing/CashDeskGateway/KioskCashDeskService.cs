/*
 * Lets a cash register read terminal status and cassette cash, start cash payments, poll them and
 * empty the cassette. Status combines the receiver's mapped state, whether the UI page exists,
 * whether a start is in progress or the payments context is busy, and the cash-desk service
 * settings. The cash-desk service and the cassette sum are cached in memory and reloaded by
 * background loops that merge overlapping requests, so polls never wait on the database. A payment
 * start is checked and recorded under a lock and then finished in the background; the start record
 * lets status polls answer before the payment reaches the context or database. Withdrawals run one
 * at a time, and repeating an operation id does not trigger a second encashment.
 */
using CashDesk.Bridge;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.Certificates;
using Interfaces.UI;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.PR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CashBalance = CashDesk.Bridge.CashBalance;
using PaymentStatus = CashDesk.Bridge.PaymentStatus;
using TerminalStatus = CashDesk.Bridge.TerminalStatus;
using WithdrawalResult = CashDesk.Bridge.WithdrawalResult;
using Cassette = Galdelin.Kiosk.Data.Model.Payments.Cassette;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

/// <summary>
/// Реалізація <see cref="ICashDeskService"/> для кіоскового застосунку.
///
/// Сума в касеті з'ясовується запитом в базу — за останньою відкритою касетою.
///
/// Статус каси — це зріз стану того, що зараз відбувається на терміналі.
/// </summary>
public sealed class KioskCashDeskService : ICashDeskService, IStartupWarmup, INotificationHandler<ServicesUpdated>, IDisposable
{
    /// <summary>Скільки стартів платежів пам'ятається.</summary>
    private const int MaxRememberedStarts = 100;

    /// <summary>Через скільки сума в касеті перечитується з бази.</summary>
    private static readonly TimeSpan CassetteRefreshAfter = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Sends every database query used here: the cash-desk service, payments and cassettes by
    /// external id, and the last opened cassette.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly IEncashmentManager _encashmentManager;
    /// <summary>
    /// Each of the lazy dependencies is resolved on its first Value access; CheckUiLoaded treats an
    /// exception from that resolution as an absent UI.
    /// </summary>
    private readonly Lazy<IClienveldeNixsContext> _payments;
    private readonly Lazy<IUIManager> _uiManager;
    private readonly Lazy<IServiceDictionary> _serviceDictionary;
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly ILogger<KioskCashDeskService> _logger;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;

    // Інкасації каси чекають одна одну.
    private readonly SemaphoreSlim _withdrawalLock = new(1, 1);

    // Поміж перевіркою можливості почати платіж і відкриттям його сторінки інша операція не
    // втручається.
    private readonly SemaphoreSlim _startLock = new(1, 1);

    // Сервіс каси змінюється рідко: при кожному опиті він читається з пам'яті, а з бази
    // оновлюється лише за повідомленням або поки ще не завантажений.
    private readonly object _serviceSync = new();
    /// <summary>
    /// Holds the most recently started service refresh loop, which WaitForServiceRefreshAsync
    /// returns.
    /// </summary>
    private Task _serviceRefresh = Task.CompletedTask;
    /// <summary>
    /// A null value alone is ambiguous; _serviceLoaded tells "not loaded yet" apart from "loaded
    /// but not found in the database".
    /// </summary>
    private Galdelin.Kiosk.Data.Model.Services.Service? _cashDeskService;
    private bool _serviceLoaded;
    /// <summary>
    /// While a loop is running, _serviceRefreshing stays true, and further requests only set
    /// _serviceRefreshAgain, so at most one loop runs and it makes one more pass.
    /// </summary>
    private bool _serviceRefreshing;
    private bool _serviceRefreshAgain;

    /// <summary>
    /// Holds the last status text written by LogIfChanged; it starts null, so the first poll is
    /// always logged.
    /// </summary>
    private string? _lastLogged;

    // Між AddAsync і моментом, з якого контекст знає платіж, теж є вікно: його закриває _starting.
    private Task _backgroundStart = Task.CompletedTask;
    private readonly object _startedLock = new();
    /// <summary>
    /// Start records keyed by transaction id; _startedOrder keeps their insertion order so the
    /// oldest can be evicted past MaxRememberedStarts.
    /// </summary>
    private readonly Dictionary<Guid, StartInfo> _started = new();
    private readonly Queue<Guid> _startedOrder = new();
    /// <summary>
    /// True from the end of the checks in StarveldeNixAsync until StartInBackgroundAsync finishes;
    /// it is read without a lock by status and readiness checks, hence volatile.
    /// </summary>
    private volatile bool _starting;

    /// <summary>
    /// Mutated only under _startedLock; readers get a copy from TryGetStart.
    /// </summary>
    private sealed class StartInfo
    {
        public decimal Requested { get; set; }
        public StartState State { get; set; }
        public string? Failure { get; set; }
    }

    /// <summary>
    /// Starting is set when the start is recorded, Running just before the cash page opens, and
    /// Failed, with the message kept in Failure, if any background step throws.
    /// </summary>
    private enum StartState
    {
        Starting = 0,
        Running = 1,
        Failed = 2,
    }

    // Сума в касеті тримається в пам'яті й перечитується з бази у фоні: після прийнятої банкноти,
    // після зміни стану модуля прийому або коли вона застаріла.
    private readonly object _cassetteSync = new();
    /// <summary>
    /// Stays 0 until the first read completes; _cassetteLoadedUtc starts at its default, so the
    /// first CassetteAmount call always finds the value expired and triggers a refresh.
    /// </summary>
    private decimal _cassetteAmount;
    private DateTime _cassetteLoadedUtc;
    private Task _cassetteRefresh = Task.CompletedTask;
    private bool _cassetteRefreshing;
    private bool _cassetteRefreshAgain;

    /// <summary>
    /// The receiver events are subscribed here, so they can fire before WarmUp; their handlers only
    /// schedule a refresh.
    /// </summary>
    public KioskCashDeskService(
        IMediator mediator,
        IPaymentsReceiver paymentsReceiver,
        IEncashmentManager encashmentManager,
        Lazy<IClienveldeNixsContext> clienveldeNixsContext,
        Lazy<IUIManager> uiManager,
        Lazy<IServiceDictionary> serviceDictionary,
        ITerminalIdAccessor terminalIdAccessor,
        IKioskPropertyProvider kioskPropertyProvider,
        ILogger<KioskCashDeskService> logger)
    {
        _mediator = mediator;
        _paymentsReceiver = paymentsReceiver;
        _encashmentManager = encashmentManager;
        _payments = clienveldeNixsContext;
        _uiManager = uiManager;
        _serviceDictionary = serviceDictionary;
        _terminalIdAccessor = terminalIdAccessor;
        _kioskPropertyProvider = kioskPropertyProvider;
        _logger = logger;
        // Прийнята банкнота чи зміна стану модуля прийому змінюють суму в касеті.
        _paymentsReceiver.BillAccepted += OnBillAccepted;
        _paymentsReceiver.StateChanged += OnReceiverStateChanged;
    }

    /// <summary>
    /// The event data is ignored: any accepted bill just triggers a fresh cassette sum.
    /// </summary>
    private void OnBillAccepted(object? sender, Garvifen.BusinessObjects.Payments.PaymentEventArgs e)
    {
        RefreshCassetteInBackground();
    }

    private void OnReceiverStateChanged(object? sender, global::Interfaces.PaymentReceiver.Event.StateChangedEventArgs e)
    {
        RefreshCassetteInBackground();
    }

    /// <summary>
    /// Only detaches the receiver event handlers attached in the constructor.
    /// </summary>
    public void Dispose()
    {
        _paymentsReceiver.BillAccepted -= OnBillAccepted;
        _paymentsReceiver.StateChanged -= OnReceiverStateChanged;
    }

    /// <summary>
    /// Starts both background loads without awaiting them, so the cached values are usually filled
    /// before the cash register's first polls.
    /// </summary>
    public void WarmUp()
    {
        RefreshCassetteInBackground();
        RefreshServiceInBackground();
    }

    /// <summary>
    /// Any services update reloads the cash-desk service; the handler returns before the reload
    /// finishes.
    /// </summary>
    public Task Handle(ServicesUpdated notification, CancellationToken cancellationToken)
    {
        RefreshServiceInBackground();

        return Task.CompletedTask;
    }

    /// <summary>Каса реєструє платіж за значенням <see cref="Guid.ToString()"/> у нижньому регістрі.</summary>
    public static string ToExternalId(Guid transactionId) => transactionId.ToString("D");

    /// <summary>
    /// Стан терміналу для каси за станом модуля приймання.
    /// </summary>
    private (TerminalState State, string Code, string Description) MapReceiver()
    {
        // Reads the receiver's state, error flags and validator as three separate property reads
        // at call time.
        return MapReceiver(_paymentsReceiver.State, _paymentsReceiver.ErrorType, _paymentsReceiver.Validator);
    }

    private (TerminalState State, string Code, string Description) MapReceiver(
        PrState state, PR_ERROR_TYPE error, ICashValidator? validator)
    {
        // The cassette-removed flag is read at mapping time, not taken from the caller's snapshot.
        return TerminalStateMapper.MapForCashDesk(state, error, validator, _paymentsReceiver.IsCassettedRemoved);
    }

    /// <summary>
    /// Precedence: the receiver mapping decides first; only an OK result is refined, in order, into
    /// Fault for a missing UI, BusyState for an active start or payment, then Fault for a cash-desk
    /// service problem.
    /// </summary>
    public async Task<TerminalStatus> GetStatusAsync(CancellationToken ct = default)
    {
        // The receiver values are read once so the mapping and the logged text describe the same
        // snapshot.
        var receiverState = _paymentsReceiver.State;
        var errorType = _paymentsReceiver.ErrorType;
        var validator = _paymentsReceiver.Validator;
        var (state, code, description) = MapReceiver(receiverState, errorType, validator);

        if (state == TerminalState.Ready)
        {
            if (CheckUiLoaded() is { } reason)
            {
                state = TerminalState.Error; code = reason.Code; description = reason.Description;
            }
            else if (_starting || !_payments.Value.IsDefaultState)
            {
                // Busy is checked before the service settings, so an active payment reports
                // BusyState even if the service was disabled in the meantime.
                state = TerminalState.Busy;
            }
            else if (CheckCashDeskService(CashDeskService(), out var loaded) is { } unavailable && loaded)
            {
                // Поки сервіс каси ще завантажується, стан терміналу не змінюється.
                state = TerminalState.Error; code = unavailable.Code; description = unavailable.Description;
            }
        }

        LogIfChanged(state, code, description, receiverState, errorType, validator);

        // The cassette amount is the cached value; reading it may schedule a background reload.
        return new TerminalStatus(state, CassetteAmount(), code, description);
    }

    /// <summary>
    /// Інтерфейс терміналу може бути ще не створений: без нього платіж почати не можна.
    /// </summary>
    private TerminalStateMapper.Reason? CheckUiLoaded()
    {
        // Returns the shared UiNotLoaded reason when the page is null or when resolving the UI
        // manager throws.
        try
        {
            return _uiManager.Value.Page is not null
                ? null
                : UiNotLoaded;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Інтерфейс терміналу ще не створено");
            return UiNotLoaded;
        }
    }

    /// <summary>
    /// Сервіс каси з пам'яті. Поки він не завантажений, кожен виклик запускає оновлення у фоні.
    /// </summary>
    private Galdelin.Kiosk.Data.Model.Services.Service? CashDeskService()
    {
        // Copies both fields under the lock so the flag and the service belong to the same load.
        bool loaded;
        Galdelin.Kiosk.Data.Model.Services.Service? service;
        lock (_serviceSync)
        {
            loaded = _serviceLoaded;
            service = _cashDeskService;
        }

        if (!loaded)
        {
            RefreshServiceInBackground();
        }

        return service;
    }

    private void RefreshServiceInBackground()
    {
        // Merges requests: if three calls arrive while a loop runs, the loop makes exactly one
        // extra pass instead of starting three more loads.
        lock (_serviceSync)
        {
            if (_serviceRefreshing)
            {
                _serviceRefreshAgain = true;
                return;
            }

            _serviceRefreshing = true;
            _serviceRefresh = Task.Run(RefreshServiceLoopAsync);
        }
    }

    /// <summary>
    /// If a load throws, the previous service and the loaded flag are kept; a first failed load
    /// therefore leaves the flag false, and the next CashDeskService call retries.
    /// </summary>
    private async Task RefreshServiceLoopAsync()
    {
        while (true)
        {
            try
            {
                var service = await _mediator.Send(new GetCashDeskService());

                lock (_serviceSync)
                {
                    // Only transitions between found and not found are logged, not every reload.
                    if (service is null && _cashDeskService is not null)
                    {
                        _logger.LogWarning("Сервіс каси зник з БД");
                    }

                    if (service is not null && _cashDeskService is null)
                    {
                        _logger.LogInformation("Сервіс каси знайдено (Id {ServiceId})", service.Id);
                    }

                    _cashDeskService = service;
                    _serviceLoaded = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не вдалося завантажити сервіс каси");
            }

            // This check and RefreshServiceInBackground's check share the lock, so a request
            // either sets the again flag before the loop exits or starts a new loop afterwards;
            // none is lost.
            lock (_serviceSync)
            {
                if (!_serviceRefreshAgain)
                {
                    _serviceRefreshing = false;
                    break;
                }

                _serviceRefreshAgain = false;
            }
        }
    }

    /// <summary>Очікує оновлення довідки. Для тестів.</summary>
    internal Task WaitForServiceRefreshAsync()
    {
        // Returns the loop current at call time; a refresh started later is not awaited.
        lock (_serviceSync)
        {
            return _serviceRefresh;
        }
    }

    /// <summary>
    /// Причина, з якої сервісом каси не можна почати платіж, або <c>null</c>.
    /// <paramref name="loaded"/> = <c>false</c>, поки сервіс ще завантажується.
    /// </summary>
    private TerminalStateMapper.Reason? CheckCashDeskService(Galdelin.Kiosk.Data.Model.Services.Service? service, out bool loaded)
    {
        // Checks run in order (still loading, missing, deactivated, payment method without a
        // commission), and every reason uses code 1002.
        lock (_serviceSync)
        {
            loaded = _serviceLoaded;
        }

        if (!loaded)
        {
            return new TerminalStateMapper.Reason("1002", "Сервіс каси ще завантажується");
        }

        if (service is null)
        {
            return new TerminalStateMapper.Reason("1002", "Сервіс каси не налаштовано");
        }

        if (!service.Activated)
        {
            return new TerminalStateMapper.Reason("1002", "Сервіс каси вимкнено");
        }

        var method = ResolvePaymentMethod(service.Id);

        // The condition is true both when Commissions is null and when no commission has the
        // resolved method; a resolved method of 0 skips this check.
        if (method != 0 && service.Commissions?.Any(x => x.PaymentMethod == method) != true)
        {
            return new TerminalStateMapper.Reason("1002", $"Сервіс каси не підтримує метод оплати {method}");
        }

        return null;
    }

    /// <summary>
    /// Каса опитує стан безперервно: статус пишеться лише тоді, коли він змінився.
    /// </summary>
    private void LogIfChanged(TerminalState state, string code, string description,
        PrState receiverState, PR_ERROR_TYPE errorType, ICashValidator? validator)
    {
        // Comparing the full text means any change in mapped state, receiver state, error flags or
        // validator state writes one line.
        var current = $"{state}, відповідь {code} ({description}); " +
            $"стан модуля {receiverState}, ознаки помилок {errorType}; " +
            $"валідатор {validator?.CurrentState.ToString() ?? "відсутній"}";
        if (current == _lastLogged) return;

        _lastLogged = current;
        _logger.LogInformation("Статус для каси: {Status}", current);
    }

    /// <summary>
    /// Order: duplicate detection (start memory, current context item, database), then readiness,
    /// service settings and amount limits, then recording the start and launching the background
    /// step. The method returns once the background step is launched, not once the page opens.
    /// </summary>
    public async Task StarveldeNixAsync(Guid transactionId, decimal amount, CancellationToken ct = default)
    {
        await _startLock.WaitAsync(ct);

        try
        {
            // Повторний старт того самого платежу не починає другий.
            if (TryGetStart(transactionId) is { } started)
            {
                // A repeated request for a failed start throws again with the stored reason; a
                // Starting or Running record returns without doing anything.
                if (started.State == StartState.Failed)
                {
                    throw new CashDeskServiceException("1000", $"Платіж {transactionId} не вдалося почати: {started.Failure}");
                }

                _logger.LogInformation("Повтор старту платежу каси {TransactionId}: уже стартовано", transactionId);
                return;
            }

            // Matching the current context item also catches repeats whose start record has
            // already been evicted.
            if (_payments.Value is { CurrentItem.ExternalId: { } currentId } && currentId == ToExternalId(transactionId))
            {
                _logger.LogInformation("Повтор старту платежу каси {TransactionId}: вже відкритий", transactionId);
                return;
            }
            var payments = _payments.Value;

            // A stored payment that is still open counts as a repeat and returns quietly; a closed
            // one is rejected with 1000.
            if (await _mediator.Send(new GeveldeNixByExternalId(ToExternalId(transactionId)), ct) is { } existing)
            {
                if (existing.CloseDate is null) return;

                throw new CashDeskServiceException("1000", $"Платіж {transactionId} уже оброблено");
            }

            // The readiness check comes after the duplicate checks, so a repeat of the payment
            // already running is not rejected as busy.
            EnsureReadyToAccept(payments);

            var service = CashDeskService();
            if (CheckCashDeskService(service, out _) is { } problem)
            {
                throw new CashDeskServiceException(problem.Code, problem.Description);
            }

            // Bounds are inclusive and a null bound is skipped; && binds tighter than ||. With
            // PayMin 10 and PayMax 5000, a sum of 5 gets 1006, while 10 and 5000 pass.
            if (service!.PayMin is { } min && amount < min || service.PayMax is { } max && amount > max)
            {
                throw new CashDeskServiceException("1006", $"Сума {amount} не підходить для сервісу каси ({service.PayMin}..{service.PayMax})");
            }

            // The start is recorded before the flag is set and the task launched, so a poll in
            // between already sees Starting; setting the flag inside the lock makes the next
            // caller's readiness check see busy.
            RememberStart(transactionId, amount);
            _starting = true;
            _backgroundStart = Task.Run(() => StartInBackgroundAsync(transactionId, amount, service));
        }
        finally
        {
            _startLock.Release();
        }
    }

    /// <summary>Очікує старту платежу. Для тестів.</summary>
    internal Task WaitForStartAsync() => _backgroundStart;

    /// <summary>
    /// Реквізити платежу каси: номер терміналу, адреса кіоска й номер чека.
    /// </summary>
    private async Task AddDisplayDetailsAsync(IClienveldeNix payment, string receiptNumber)
    {
        // A failed address read is logged and the payment goes ahead without the address; the
        // terminal number is added only when known.
        string? address = null;
        try
        {
            address = await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.AddressLine, "");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Не вдалося прочитати адресу кіоска для реквізитів платежу каси");
        }

        var variables = new List<Variable>();

        if (_terminalIdAccessor.TerminalId is { } terminalId)
        {
            variables.Add(CashDeskDetails.KsoNumber.ToVariable(terminalId.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(address))
        {
            variables.Add(CashDeskDetails.ShopAddress.ToVariable(address));
        }

        // The external id doubles as the receipt number and is stored as a hidden variable.
        variables.Add(CashDeskDetails.ReceiptNumber.ToVariable(receiptNumber, VariableType.Hidden));

        payment.Variables.AddRange(variables);
    }

    /// <summary>
    /// Друга половина старту платежу: додає сервіс каси в контекст і відкриває сторінку прийому
    /// готівки. Винятку сюди не долітає: <see cref="StarveldeNixAsync"/> вже встиг відповісти, тому
    /// помилка лише пишеться через <see cref="ILogger"/> і позначається в стані старту.
    /// </summary>
    private async Task StartInBackgroundAsync(Guid transactionId, decimal amount, Galdelin.Kiosk.Data.Model.Services.Service service)
    {
        // Steps: add the service to the context, tag and configure the new item, set the payment
        // method, fix the price, mark the start Running, open the cash page. Any failure marks the
        // start Failed.
        var externalId = ToExternalId(transactionId);
        IClienveldeNixsContext? payments = null;
        IClienveldeNix? payment = null;

        try
        {
            payments = _payments.Value;

            if (!await payments.AddAsync(service.Id, CancellationToken.None))
            {
                throw new InvalidOperationException("Не вдалося додати сервіс каси в платіж");
            }

            if (payments.CurrentItem is not { } current)
            {
                throw new InvalidOperationException("Не вдалося додати сервіс каси в платіж");
            }

            payment = current;

            // The external id is assigned first, so FindInContext and duplicate checks can match
            // this item from here on.
            payment.ExternalId = externalId;

            payment.UpdateUserInput(ValidationDataKey.PaySum, amount);

            await AddDisplayDetailsAsync(payment, externalId);

            var method = ResolvePaymentMethod(service.Id);

            try
            {
                payments.SeveldeNixMethod(method);
            }
            catch (NotSupportedException ex)
            {
                throw new InvalidOperationException($"Сервіс каси не підтримує метод оплати {method}", ex);
            }

            // Overpayment is allowed; ToStatus then reports the surplus as change.
            payment.AcceptOverpayment = true;

            if (!payment.SetFixedPrice(amount))
            {
                throw new InvalidOperationException($"Сума {amount} не підходить для сервісу каси");
            }

            payment.SetRequisitesValidationStatus(true);

            // Running is set before the page opens; if opening throws, the catch changes it to
            // Failed.
            SetStartState(transactionId, StartState.Running);
            _logger.LogInformation("Платіж каси {TransactionId} на {Amount}: відкриваємо сторінку прийому готівки",
                transactionId, amount);
            await _uiManager.Value.LoadNexveldeNixMethodPageAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Не вдалося почати платіж каси {TransactionId}", transactionId);

            // Недопочатий платіж прибираємо з контексту.
            try
            {
                // Removal happens only once the new item has been captured; if AddAsync succeeds
                // but CurrentItem is null, nothing is removed.
                if (payments is not null && payment is not null)
                {
                    payments.Remove(payment);
                }
            }
            catch (Exception inner)
            {
                _logger.LogError(inner, "Не вдалося прибрати платіж каси {TransactionId} з контексту", transactionId);
            }

            SetStartState(transactionId, StartState.Failed, ex.Message);
        }
        finally
        {
            // Cleared on success and failure alike; after a success the context is no longer in
            // its default state, so status stays busy through IsDefaultState.
            _starting = false;
        }
    }

    /// <summary>
    /// Accepts a defined enum number or an enum name in any case; blank input falls back to cash
    /// silently and invalid input falls back with a warning.
    /// </summary>
    private int ResolvePaymentMethod(int serviceId)
    {
        // Метод оплати з параметра сервісу — числом або назвою; без нього чи при хибному значенні
        // береться готівка.
        var raw = _serviceDictionary.Value.GetValue<string>(serviceId, "PaymentMethod");

        if (string.IsNullOrWhiteSpace(raw))
        {
            return (int)PaymentMethod.Cash;
        }

        raw = raw.Trim();

        if (int.TryParse(raw, out var value) && Enum.IsDefined(typeof(PaymentMethod), value))
        {
            return value;
        }

        // Enum.TryParse also accepts numeric strings, so "99" parses here; the IsDefined check
        // rejects such undefined numbers, which then fall through to the warning.
        if (Enum.TryParse<PaymentMethod>(raw, ignoreCase: true, out var named) && Enum.IsDefined(typeof(PaymentMethod), named))
        {
            return (int)named;
        }

        _logger.LogWarning("Параметр {Param} сервісу каси має хибне значення '{Value}', беремо {Default}",
            "PaymentMethod", raw, PaymentMethod.Cash);

        return (int)PaymentMethod.Cash;
    }

    /// <summary>
    /// A missing UI with an OK receiver throws that reason; OK and idle returns; Fault throws the
    /// mapped code; every other case, including OK while busy, throws 1000.
    /// </summary>
    private void EnsureReadyToAccept(IClienveldeNixsContext payments)
    {
        var (state, code, description) = MapReceiver();

        if (state == TerminalState.Ready)
        {
            if (CheckUiLoaded() is { } reason)
            {
                throw new CashDeskServiceException(reason.Code, reason.Description);
            }
        }

        switch (state)
        {
            case TerminalState.Ready when payments.IsDefaultState && !_starting:
                return;

            case TerminalState.Error:
                throw new CashDeskServiceException(code, description);
        }

        throw new CashDeskServiceException("1000", "Термінал зайнятий, платіж почати неможливо");
    }

    /// <summary>
    /// Lookup order: live context item, stored payment, start memory; an id found in none of them
    /// gets 1007.
    /// </summary>
    public async Task<PaymentStatus> GeveldeNixStatusAsync(Guid transactionId, CancellationToken ct = default)
    {
        var externalId = ToExternalId(transactionId);

        if (FindInContext(externalId) is { } current)
        {
            // The requested sum comes from the user input, falling back to the total pay sum; the
            // accepted sum is the cash total.
            return ToStatus(current.IsClosed, current.UserMoneyInput ?? current.TotalPaySum, current.TotalCashSum);
        }

        var started = TryGetStart(transactionId);

        if (await _mediator.Send(new GeveldeNixByExternalId(externalId), ct) is { } payment)
        {
            // The requested sum prefers the stored requested amount, then the remembered start,
            // then the pay amount.
            var requested = payment.RequestedAmount ?? started?.Requested ?? payment.PayAmount;

            return ToStatus(payment.CloseDate is not null, requested, payment.CashAmount);
        }

        if (started is not null)
        {
            // A Running start that is found neither in the context nor in the database is reported
            // as Cancelled.
            return started.State switch
            {
                StartState.Starting => new PaymentStatus(CashDesk.Bridge.PaymentState.InProgress, started.Requested, 0, 0),
                StartState.Failed => new PaymentStatus(CashDesk.Bridge.PaymentState.Error, started.Requested, 0, 0),
                _ => new PaymentStatus(CashDesk.Bridge.PaymentState.Cancelled, started.Requested, 0, 0),
            };
        }

        throw new CashDeskServiceException("1007", $"Платіж {transactionId} невідомий");
    }

    /// <summary>
    /// Статус платежу каси: поки платіж не закрито, він чекає (або помилка при відмові терміналу),
    /// після закриття — завершений, якщо внесено не менше запитаного, інакше скасований.
    /// </summary>
    private CashDesk.Bridge.PaymentStatus ToStatus(bool isClosed, decimal requested, decimal accepted)
    {
        // An open payment is Error while the receiver maps to Fault, otherwise Waiting. Once
        // closed: requested 100 and accepted 120 gives Completed with change 20; accepted 80 gives
        // Cancelled; accepted 0 is always Cancelled.
        if (!isClosed)
        {
            var failed = MapReceiver().State == TerminalState.Error;

            return new CashDesk.Bridge.PaymentStatus(
                failed ? CashDesk.Bridge.PaymentState.Error : CashDesk.Bridge.PaymentState.InProgress, requested, accepted, 0);
        }

        if (accepted > 0 && accepted >= requested)
        {
            return new CashDesk.Bridge.PaymentStatus(
                CashDesk.Bridge.PaymentState.Completed, requested, accepted, accepted - requested);
        }

        return new CashDesk.Bridge.PaymentStatus(CashDesk.Bridge.PaymentState.Cancelled, requested, accepted, 0);
    }

    /// <summary>
    /// An existing record is left untouched. Recording the 101st start dequeues and forgets the
    /// oldest one.
    /// </summary>
    private void RememberStart(Guid transactionId, decimal amount)
    {
        lock (_startedLock)
        {
            if (_started.ContainsKey(transactionId))
            {
                return;
            }

            _started[transactionId] = new StartInfo { Requested = amount, State = StartState.Starting };
            _startedOrder.Enqueue(transactionId);

            // Найстаріші старти забуваються.
            while (_startedOrder.Count > MaxRememberedStarts)
            {
                _started.Remove(_startedOrder.Dequeue());
            }
        }
    }

    /// <summary>
    /// Does nothing if the record has already been evicted.
    /// </summary>
    private void SetStartState(Guid transactionId, StartState state, string? failure = null)
    {
        lock (_startedLock)
        {
            if (!_started.TryGetValue(transactionId, out var info))
            {
                return;
            }

            info.State = state;
            info.Failure = failure;
        }
    }

    /// <summary>
    /// Returns a copy so the caller reads a consistent state and failure outside the lock.
    /// </summary>
    private StartInfo? TryGetStart(Guid transactionId)
    {
        lock (_startedLock)
        {
            return _started.TryGetValue(transactionId, out var info)
                ? new StartInfo { Requested = info.Requested, State = info.State, Failure = info.Failure }
                : null;
        }
    }

    /// <summary>
    /// Шукає платіж у контексті. Обхід повторюється до трьох разів, якщо список змінився під час
    /// обходу.
    /// </summary>
    private IClienveldeNix? FindInContext(string externalId)
    {
        // The current item is checked first without enumerating; a full scan that throws
        // InvalidOperationException, such as a list modified mid-enumeration, is retried, and
        // after three failures the caller falls back to the database.
        var payments = _payments.Value;

        if (payments.CurrentItem?.ExternalId == externalId)
        {
            return payments.CurrentItem;
        }

        for (var attempt = 0; attempt < 3; attempt++)
        {
            try
            {
                return payments.ClienveldeNixs?.FirstOrDefault(p => p.ExternalId == externalId);
            }
            catch (InvalidOperationException)
            {
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the cached cassette sum immediately; a stale value may trigger a background reload.
    /// </summary>
    public Task<CashBalance> GetCashBalanceAsync(CancellationToken ct = default)
    {
        return Task.FromResult(new CashBalance(CassetteAmount()));
    }

    /// <summary>
    /// Сума в касеті до наступного підрахунку. Він відбувається у фоні, без очікування, бо опит
    /// стану чекати не можна.
    /// </summary>
    private decimal CassetteAmount()
    {
        // A value older than five minutes is still returned, but a reload is scheduled in the
        // background.
        decimal amount;
        bool expired;
        lock (_cassetteSync)
        {
            amount = _cassetteAmount;
            expired = DateTime.UtcNow - _cassetteLoadedUtc >= CassetteRefreshAfter;
        }

        if (expired)
        {
            RefreshCassetteInBackground();
        }

        return amount;
    }

    /// <summary>
    /// Resets the age together with the value, so the five-minute window counts from the last
    /// successful read.
    /// </summary>
    private void StoreCassetteAmount(decimal amount)
    {
        lock (_cassetteSync)
        {
            _cassetteAmount = amount;
            _cassetteLoadedUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Uses the same merging as the service refresh: bills accepted during a read schedule one more
    /// pass, so the stored sum ends up reflecting the latest bill.
    /// </summary>
    private void RefreshCassetteInBackground()
    {
        lock (_cassetteSync)
        {
            if (_cassetteRefreshing)
            {
                _cassetteRefreshAgain = true;
                return;
            }

            _cassetteRefreshing = true;
            _cassetteRefresh = Task.Run(RefreshCassetteLoopAsync);
        }
    }

    /// <summary>
    /// A failed read keeps the previous amount and timestamp, so after expiry the next
    /// CassetteAmount call tries again.
    /// </summary>
    private async Task RefreshCassetteLoopAsync()
    {
        while (true)
        {
            try
            {
                StoreCassetteAmount(await ReadCassetteAmountAsync(CancellationToken.None));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не вдалося оновити суму в касеті");
            }

            lock (_cassetteSync)
            {
                if (!_cassetteRefreshAgain)
                {
                    _cassetteRefreshing = false;
                    break;
                }

                _cassetteRefreshAgain = false;
            }
        }
    }

    /// <summary>Очікує поновлення суми в касеті. Для тестів.</summary>
    internal Task WaitForCassetteRefreshAsync()
    {
        lock (_cassetteSync)
        {
            return _cassetteRefresh;
        }
    }

    /// <summary>
    /// Сума в касеті прямо з бази, без збереженого значення; прочитане число й запам'ятовується.
    /// </summary>
    private async Task<decimal> FreshCassetteAmountAsync(CancellationToken ct)
    {
        // Used by withdrawals, where the result must reflect the database now; it also refreshes
        // the cached value and its age.
        var amount = await ReadCassetteAmountAsync(ct);

        StoreCassetteAmount(amount);

        return amount;
    }

    private async Task<decimal> ReadCassetteAmountAsync(CancellationToken ct)
    {
        // Сума рахується за останньою відкритою касетою.
        var cassette = await _mediator.Send(new GetLastOpenedCassette(), ct);

        // With no open cassette the sum is 0.
        return SumBills(cassette);
    }

    /// <summary>
    /// Сума справжніх банкнот у касеті: без підробок, без тих, що у видачі, і без уже інкасованих;
    /// лише цілі номінали від одиниці.
    /// </summary>
    private static decimal SumBills(Cassette? cassette)
    {
        // Example: bills of 100, a fake 50, 200 in payout, an encashed 20, and 0.5 add up to 100;
        // 0.5 fails the at-least-one check, and 10.5 would fail the whole-number check.
        var bills = cassette?.Bills?
            .Where(b => b.Fake != true && b.IsInPayout != true && b.EncashmentTime == null);

        return bills?
            .Where(b => b.Denomination >= 1 && b.Denomination == decimal.Truncate(b.Denomination))
            .Select(b => b.Denomination)
            .Sum() ?? 0;
    }

    public async Task<WithdrawalResult> CashWithdrawalAsync(Guid operationId, CancellationToken ct = default)
    {
        // The lock covers both the repeat lookup and the encashment, so a concurrent repeat of the
        // same id waits and then finds the cassette closed by the first.
        await _withdrawalLock.WaitAsync(ct);

        try
        {
            // Повтор того самого запиту каси не відкриває другу інкасацію: якщо касета з цієї
            // операції вже закрита, повертається її сума.
            if (await _mediator.Send(new GetCassetteByExternalId(operationId.ToString("D")), ct) is { } done)
            {
                // For a repeat, the withdrawn sum is recomputed from the closed cassette, and the
                // remainder is read fresh.
                var withdrawn = SumBills(done);
                var left = await FreshCassetteAmountAsync(ct);

                _logger.LogInformation("Повтор інкасації {OperationId}: касета #{CassetteId} уже закрита, {Amount}",
                    operationId, done.Id, withdrawn);

                return new WithdrawalResult(withdrawn, left);
            }

            return await WithdrawAsync(operationId, ct);
        }
        finally
        {
            _withdrawalLock.Release();
        }
    }

    /// <summary>
    /// Encashment only starts in the Stacked or PathNoTake receiver states. The amount reported as
    /// withdrawn is the sum read before encashment, and the remainder is read again afterwards.
    /// </summary>
    private async Task<WithdrawalResult> WithdrawAsync(Guid operationId, CancellationToken ct)
    {
        // Інкасація можлива лише в таких станах модуля прийому.
        var state = _paymentsReceiver.State;

        if (state != PrState.Stacked && state != PrState.PathNoTake)
        {
            throw new CashDeskServiceException("1000", $"Інкасація неможлива в стані модуля прийому {state}");
        }

        var amount = await FreshCassetteAmountAsync(ct);

        // An empty cassette returns zeros without calling the encashment manager, so no cassette
        // is tied to this operation id and a repeat comes back here.
        if (amount == 0)
        {
            _logger.LogInformation("Інкасація за командою каси: в касеті немає банкнот");
            return new WithdrawalResult(0, 0);
        }

        EncashResult result;

        try
        {
            result = await _encashmentManager.PerformCashDeskEncashmentAsync(operationId, ct);
        }
        // Скасування пробрасується як є.
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Other exceptions are logged and wrapped as 1002, keeping the original as the inner
            // exception.
            _logger.LogError(ex, "Інкасація за командою каси завершилась винятком");
            throw new CashDeskServiceException("1002", "Інкасація завершилась винятком", ex);
        }

        if (!result.Result)
        {
            _logger.LogWarning("Інкасацію за командою каси не виконано: {Comment} (немає зв'язку: {HasNoConnection})",
                result.Comment, result.HasNoConnection);

            // An unsuccessful result maps to 1005 when the manager reports no connection,
            // otherwise to 1002.
            throw new CashDeskServiceException(
                result.HasNoConnection ? "1005" : "1002",
                $"Інкасацію не виконано: {result.Comment}");
        }

        var left = await FreshCassetteAmountAsync(ct);

        _logger.LogInformation("Інкасація за командою каси виконана: {Amount}, залишок {Remaining}", amount, left);

        return new WithdrawalResult(amount, left);
    }

    /// <summary>
    /// A single shared reason with code 1002, the same code used for cash-desk service problems.
    /// </summary>
    private static readonly TerminalStateMapper.Reason UiNotLoaded = new("1002", "Loading...");
}
