/*
 * Runs cash collection for the kiosk's bill cassette and produces the collection receipt. Local,
 * remote and cash-desk starts all go through PerformEncashmentInternalAsync. It serializes work on
 * _operationLock and then runs the core steps in order: unlock the validator, check module state
 * and cassette, close open payments and payouts, send unsent ones, reconcile the cassette with the
 * server, then close it fully or partially in the local store. The cash-desk path first closes the
 * cassette and installs a new one under the lock, then runs the reconciliation in the background
 * with the already-closed cassette. Receipt helpers build the check from a factory template and
 * either print it the configured number of times or turn the rendered text into HTML.
 */
using AutoMapper;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payouts;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Processing.Encashment;
using Galdelin.Kiosk.Processing.Encashment.Factory;
using global::Interfaces;
using global::Interfaces.CashValidator.Enums;
using global::Interfaces.Printers;
using global::Interfaces.Printers.Enum;
using MediatR;
using Microsoft.Extensions.Logging;
using Polly;
using SettingsConfig;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.PR;
using PaymentModules.Encashment.Providers;
using EventSource = Galdelin.Kiosk.Data.Enums.EventSource;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// Every path that touches the open cassette must hold _operationLock, the one SemaphoreSlim with a
/// count of one, so only one collection or cassette change runs at a time.
/// </summary>
internal class EncashmentManager: IEncashmentManager
{
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly IMediator _mediator;
    private readonly IPaymentsApiClient _paymentsApiClient;
    private readonly IPayoutsApiClient _payoutsApiClient;
    private readonly IMapper _mapper;
    private readonly IXmlCheckPrint _xmlCheckPrint;
    private readonly ICheckPrint _checkPrint;
    private readonly IEncashmentCheckFactory _encashmentCheckFactory;
    private readonly ILogger<EncashmentManager> _logger;
    private readonly Modules.Connection.Modules.INetworkDeviceManager _networkDeviceManager;

    private readonly SettingsManager _settingsManager;
    /// <summary>
    /// Read through the settings manager on each access, so the copy count used when printing
    /// reflects the settings current at that moment.
    /// </summary>
    private Settings Settings => _settingsManager.Settings;

    /// <summary>
    /// Узгоджує: реальна інкасація купюр (PerformEncashmentCoreAsync) ↔ відкриття нової касети
    /// (TryInstallNewCassette). Інакше обидві доріжки можуть бачити одну касету як "ще відкриту"
    /// і провести інкасацію/закрити її вдруге.
    /// </summary>
    private readonly SemaphoreSlim _operationLock = new(1, 1);

    public EncashmentManager(
        IPaymentsReceiver paymentsReceiver,
        IMediator mediator,
        IPaymentsApiClient paymentsApiClient,
        IPayoutsApiClient payoutsApiClient,
        IMapper mapper,
        IXmlCheckPrint xmlCheckPrint,
        ICheckPrint checkPrint,
        IEncashmentCheckFactory encashmentCheckFactory,
        ILogger<EncashmentManager> logger,
        Modules.Connection.Modules.INetworkDeviceManager networkDeviceManager,
        SettingsManager settingsManager
    )
    {
        _paymentsReceiver = paymentsReceiver;
        _mediator = mediator;
        _paymentsApiClient = paymentsApiClient;
        _payoutsApiClient = payoutsApiClient;
        _mapper = mapper;
        _xmlCheckPrint = xmlCheckPrint;
        _checkPrint = checkPrint;
        _encashmentCheckFactory = encashmentCheckFactory;
        _logger = logger;
        _networkDeviceManager = networkDeviceManager;
        _settingsManager = settingsManager;
    }

    public Task<EncashResult> PerformRemoteEncashmentAsync(int userId, bool isPartialEncashment = false, CancellationToken token = default)
    {
        // A remote run always allows collection with the cassette still inserted and never prints
        // a receipt; the fixed text fills both the name and the login in logs and on the server
        // record.
        return PerformEncashmentInternalAsync(userId, "Удаленная инкассация", "Удаленная инкассация", encashWithoutCassette: true, printEncashmentCheck: false,
            isPartialEncashment: isPartialEncashment, preparePrintRecript: null, token: token);
    }

    public Task<EncashResult> PerformEncashmentAsync(
        int userId,
        string userName,
        string userLogin,
        bool encashWithoutCassette,
        bool printEncashmentCheck = true,
        bool isPartialEncashment = false,
        Action? preparePrintRecript = null,
        CancellationToken token = default
    )
    {
        return PerformEncashmentInternalAsync(userId, userName, userLogin, encashWithoutCassette, printEncashmentCheck, isPartialEncashment, preparePrintRecript, token);
    }

    /// <inheritdoc />
    public Task<IDisposable> TryAcquireExclusiveAsync(TimeSpan timeout, CancellationToken token = default)
        => _operationLock.TryAcquireAsync(timeout, token);

    /// <summary>
    /// Інкасація за командою каси (QR → BARCODE_INCASSATION), як у старому Garvifen.
    /// Закриття касети і встановлення нової — миттєво, повертає успіх;
    /// фактична інкасація (звірка з сервером) — у фоні.
    /// </summary>
    public async Task<EncashResult> PerformCashDeskEncashmentAsync(Guid operationId, CancellationToken token = default)
    {
        // GUID, що прийшов у BARCODE_INCASSATION — зовнішній ідентифікатор операції каси.
        var externalId = operationId.ToString("D");
        // Only the local lock is held here; the server is not contacted until the background task
        // runs.
        _logger.LogInformation("Інкасація за командою каси (операція {0})", externalId);

        Data.Model.Payments.Cassette? cassette;
        await _operationLock.WaitAsync(token);
        try
        {
            // Clears a validator block before the state check, because a blocked validator would
            // otherwise keep the module from collection.
            UnlockValidator();

            var state = _paymentsReceiver.State;
            if (state != PrState.Ready && state != PrState.Locked)
            {
                _logger.LogInformation("Поточний стан модуля не дозволяє провести інкасацію");
                return new EncashResult { Result = false, Comment = "Поточний стан модуля не дозволяє провести інкасацію" };
            }

            // Миттєво забираємо касету
            cassette = await _mediator.Send(new GetLastOpenedCassette(), token);
            // Refuses when there is no cassette, when it holds no bills, or when it already has a
            // close date; each case returns before anything is changed.
            if (cassette == null || cassette.Bills.Count == 0 || cassette.CloseDate.HasValue)
            {
                _logger.LogInformation("Немає відкритої касети з купюрами. Інкасація не може бути проведена");
                return new EncashResult { Result = false, Comment = "Немає відкритої касети з купюрами. Інкасація не може бути проведена" };
            }

            var closeTime = DateTime.UtcNow;
            // The cassette is closed right away with user -1 and the cash desk's operation id, so
            // the new cassette can be installed without waiting for the server.
            await _mediator.Send(new CloseCassette(cassette.Id, userId: -1, closedDate: closeTime, isPartialEncashment: false, externalId), token);
            // Sets the close time on the in-memory object as well, because the core uses this
            // CloseDate as the collection time sent to the server and written on the final close.
            cassette.CloseDate = closeTime;
            _logger.LogInformation("Касета #{0} закрита (операція {1}), далі інкасація у фоні", cassette.Id, externalId);

            // Runs inside the lock so the closed cassette and the new one cannot be seen as open
            // at the same time by another collection.
            _paymentsReceiver.TryInstallNewCassette();
        }
        finally
        {
            // The lock must be released before the background task starts, because that task takes
            // the same non-reentrant semaphore and would block forever if this method still held
            // it.
            _operationLock.Release();
        }

        // Реальна інкасація — у фоні: звірка з сервером не блокує касу.
        // Якщо інкасація не завершиться — касету відправить EncashmentSender.
        _ = Task.Run(async () =>
        {
            // No caller token is passed to the background run, so it goes on after this method
            // returns; failures are only logged, and the cassette stays closed locally.
            try
            {
                var result = await PerformEncashmentInternalAsync(
                    userId: -1,
                    userName: "Інкасація через CashDesk",
                    userLogin: "Інкасація через CashDesk",
                    encashWithoutCassette: true,
                    printEncashmentCheck: false,
                    closedCassette: cassette);
                if (!result.Result)
                {
                    _logger.LogWarning("Інкасація касети #{0} у фоні не завершена: {1} (немає зв'язку: {2}). Відправить EncashmentSender", cassette.Id, result.Comment, result.HasNoConnection);
                }
            }
            catch(Exception ex) {
                _logger.LogError(ex, "Інкасація касети #{0} у фоні завершилась винятком. Відправить EncashmentSender", cassette.Id);
            }
        });

        // Success here means the cassette was closed and replaced locally, not that the server
        // reconciliation finished.
        return new EncashResult { Result = true };
    }

    private async Task<EncashResult> PerformEncashmentInternalAsync(
        int userId,
        string userName,
        string userLogin,
        bool encashWithoutCassette,
        bool printEncashmentCheck,
        bool isPartialEncashment = false,
        Action? preparePrintRecript = null,
        CancellationToken token = default,
            Galdelin.Kiosk.Data.Model.Payments.Cassette? closedCassette = null
        )
    {
        // Інкасація бере той самий _operationLock, що й TryInstallNewCassette: інакше фонова
        // доріжка інкасації і відкриття нової касети бачать одну й ту саму касету як "ще
        // відкриту" і проводять її двічі.
        await _operationLock.WaitAsync(token);
        try
        {
            // All checks and side effects are in the core method, so every entry point runs them
            // under the lock and the lock is released even when the core throws.
            return await PerformEncashmentCoreAsync(userId, userName, userLogin, encashWithoutCassette, printEncashmentCheck, isPartialEncashment, preparePrintRecript, token, closedCassette);
        }
        finally
        {
            _operationLock.Release();
        }
    }

    private async Task<EncashResult> PerformEncashmentCoreAsync(
        int userId,
        string userName,
        string userLogin,
        bool encashWithoutCassette,
        bool printEncashmentCheck,
        bool isPartialEncashment,
        Action? preparePrintRecript,
        CancellationToken token,
        Galdelin.Kiosk.Data.Model.Payments.Cassette? closedCassette)
    {
        _logger.LogInformation("Інкасація. Інкасатор {0}({1})", userName, userLogin);

        // A supplied closed cassette marks the cash-desk path, which skips the module-state check,
        // the cassette-removed check and the already-closed check below.
        var isCashDeskOperation = closedCassette != null;
        // Unlocks the validator even on the cash-desk path, where the caller already did so.
        UnlockValidator();

        var state = _paymentsReceiver.State;
        // Для каси касета вже закрита раніше (BARCODE_INCASSATION) — переведення стану не потрібно.
        if (!isCashDeskOperation && state != PrState.Ready && state != PrState.Locked)
        {
            _logger.LogInformation("Поточний стан модуля не дозволяє провести інкасацію");
            return new EncashResult { Result = false, Comment = "Поточний стан модуля не дозволяє провести інкасацію" };
        }

        var validator = _paymentsReceiver.Validator;

        // The property pattern does not match when the validator is null, so with no validator the
        // removed-cassette check is skipped entirely.
        if (!isCashDeskOperation && validator is { CurrentState: not ValidatorState.GainAccess })
        {
            // When collection without a removed cassette is allowed, the still-inserted cassette
            // only produces a warning and the run continues.
            if (encashWithoutCassette)
            {
                _logger.LogWarning("Касета не знята");
            }
            else
            {
                _logger.LogInformation("Касета не знята, інкасація не може бути проведена");
                return new EncashResult { Result = false, Comment = "Касета не знята, інкасація не може бути проведена" };
            }
        }

        var cassette = closedCassette ?? await _mediator.Send(new GetLastOpenedCassette(), token);
        if (cassette == null)
        {
            _logger.LogInformation("В БД не знайдено відкриту касету. Інкасація не може бути проведена");
            return new EncashResult { Result = false, Comment = "В БД не знайдено відкриту касету. Інкасація не може бути проведена" };
        }
        // The bill count is read from the cassette as loaded, before any payments are closed.
        var cassetteBillCount = cassette.Bills.Count;
        // Для каси касету вже закрито ДО запуску інкасації — це не повторна інкасація.
        var cassetteAlreadyClosed = !isCashDeskOperation && cassette.CloseDate.HasValue;
        // Both refusals below return before any payment, payout or cassette is changed.
        if (cassetteBillCount == 0)
        {
            _logger.LogInformation("Відсутні купюри для інкасації. Інкасація не може бути проведена");
            return new EncashResult { Result = false, Comment = "Відсутні купюри для інкасації. Інкасація не може бути проведена" };
        }
        if (cassetteAlreadyClosed)
        {
            _logger.LogInformation("Касета закрита. Інкасація не може бути проведена");
            return new EncashResult { Result = false, Comment = "Касета закрита. Інкасація не може бути проведена" };
        }

        // Open payments and payouts are closed before sending, so the loops below can pick them up
        // and the cassette total already includes them.
        var closedPayments = await _mediator.Send(new CloseAllPayments(), token);
        if (closedPayments > 0)
        {
            _logger.LogInformation("Закрито {0} раніше відкритих платежів", closedPayments);
        }

        await _mediator.Send(new FixPaymentsWithBrokenOpenTime(), token);

        var closedPayouts = await _mediator.Send(new CloseAllPayouts(), token);
        if (closedPayouts > 0)
        {
            _logger.LogInformation("Закрито {0} раніше відкритих видач.", closedPayouts);
        }

        // On the cash-desk path this is the time the cassette was closed, so the server record and
        // the local close share one timestamp; otherwise it is taken now, once, and used for the
        // whole run.
        var now = closedCassette?.CloseDate ?? DateTime.UtcNow;
        var hasConnection = _networkDeviceManager.IsConnected;

        // Only StatusCodeException is retried, up to three times after the first try; any other
        // exception, or the last failure, goes to the catch below.
        IAsyncPolicy policy = Policy
            .Handle<StatusCodeException>()
            .RetryAsync(3, (exception, attempt) =>
            {
                _logger.LogInformation("Звірка касети №{0} неуспішна. Спроба {1}/3", cassette.Id, attempt);
                _logger.LogError(exception.Message);
            });

        try
        {
            // Each retry reruns the whole block from the start, so payments and payouts are sent
            // again from the local store before the cassette is reconciled again.
            await policy.ExecuteAsync(async () =>
            {
                Data.Model.Payments.Payment? payment;
                // Sends one payment at a time and marks it sent only after the server call
                // succeeds; the loop ends when the store returns no further payment.
                do
                {
                    hasConnection = _networkDeviceManager.IsConnected;
                    payment = await _mediator.Send(new GeveldeNixToSend(skipIds: new ()), token);
                    if (payment != null)
                    {
                        _logger.LogInformation("Відправка платежу #{0} на сервер...", payment.Id);
                        var paymentBp = _mapper.Map<Garvifen.BusinessObjects.Payments.Payment>(payment);
                        await _paymentsApiClient.SendPaymentAsync(paymentBp, token);
                        await _mediator.Send(new MarkPaymentAsSent(payment.Id), token);
                        _logger.LogInformation("Платіж #{0} успішно відправлено на сервер", payment.Id);
                    }
                } while (payment != null);

                Data.Model.Payouts.Payout? payout;
                // Payouts go out after all payments, so the cassette is reconciled with the server
                // only after both queues are empty.
                do
                {
                    payout = await _mediator.Send(new GetPayoutToSend(), token);
                    if (payout != null)
                    {
                        _logger.LogInformation("Відправка видачі #{0} на сервер...", payout.Id);
                        var payoutBp = _mapper.Map<Garvifen.BusinessObjects.Payouts.Payout>(payout);
                        await _payoutsApiClient.SendPayoutZipAsync(payoutBp, token);
                        await _mediator.Send(new MarkPayoutAsSent(payout.Id), token);
                        _logger.LogInformation("Видача #{0} успішно відправлена на сервер", payout.Id);
                    }
                } while (payout != null);

                // Свіжа сума касети після закриття платежів.
                var freshCassette = await _mediator.Send(new GetCassetteById(cassette.Id), token)
                                    ?? cassette;

                var provideCassette = _mapper.Map<Garvifen.BusinessObjects.Cassette>(freshCassette);

                // Хто саме й коли провів інкасацію — передаємо на сервер.
                provideCassette.RemovedBy = userId;
                provideCassette.TimeRemoved = now;
                // Режим закриття касети: повне/часткове.
                provideCassette.IsPartialEncashment = isPartialEncashment;

                _logger.LogDebug("Звірка касети №{0} з сервером...", cassette.Id);
                // This server call is the reconciliation; if it throws, the local cassette is
                // neither closed nor marked as sent.
                await _paymentsApiClient.CloseCassetteAsync(provideCassette, token);
                _logger.LogDebug("Звірка касети №{0} успішна. Проведення інкасації", cassette.Id);
            });
        }
        catch (Exception ex)
        {
            // The connection is checked again at failure time, without changing the active
            // interface, so the result can tell the caller whether a lost link caused it.
            hasConnection = await _networkDeviceManager.CheckConnectionExists(token, setActiveInterface: false);
            _logger.LogError(ex, ex.Message);

            return new EncashResult
            {
                Result = false,
                Comment = "Звірка касети неуспішна. Інкасація не може бути проведена. Зверніться до менеджера",
                HasNoConnection = !hasConnection
            };
        }
        
        // A partial collection records the partial collection instead of closing the cassette and
        // does not mark it as sent; a full one closes it and then marks the close as sent.
        if (isPartialEncashment)
        {
            _logger.LogDebug("Часткове закриття касети #{0}.", cassette.Id);
            await _mediator.Send(new ToCarryOutPartialEncashment(cassette.Id, userId, now), token);
        }
        else
        {
            await _mediator.Send(new CloseCassette(cassette.Id, userId, now, isPartialEncashment), token);
            _logger.LogDebug("Касета #{0} закрита", cassette.Id);
            await _mediator.Send(new MarkClosedCassetteAsSend(cassette.Id), token);
        }

        // The callback runs after the local close and before printing, so the caller can prepare
        // for the receipt once the outcome is fixed.
        preparePrintRecript?.Invoke();

        _logger.LogInformation("Касета #{0} закрита", cassette.Id);

        if (printEncashmentCheck)
        {
            // The receipt is printed for the collected cassette's id, not for the newest open
            // cassette.
            PrintEncashmentCheck(userId, userName, userLogin, cassette.Id);
        }

        // A successful collection clears the device-communication flag and the cycle-not-performed
        // error on the receiver.
        _paymentsReceiver.HasDeviceCommunicationError = false;
        _paymentsReceiver.SetErrorType(PR_ERROR_TYPE.CYCLE_NOT_PERFORMED, false, true);
        _logger.LogInformation("Інкасація виконана успішно");

        return new EncashResult { Result = true };
    }

    public string GetEncashmentCheckForEmail(long cassetteId, int userId, string userName, string userLogin)
    {
        // Renders the check through the XML printer instead of the physical one; printer readiness
        // is not checked on this path, and its Text is then turned into HTML.
        PrintEncashCheck(_xmlCheckPrint, userName, userLogin, cassetteId);

        var html = EncashmentCheckToHtmlConverter.ToHtml(_xmlCheckPrint.Text, true);

        _logger.LogInformation("Інкасаційний чек успішно конвертовано");

        return html;
    }

    public bool PrintEncashmentCheck(int userId, string userName, string userLogin)
    {
        // Blocks until the mediator returns the id of the last open cassette; an id of 0 is
        // refused by the overload below.
        var cassetteId = _mediator.Send(new GetLastOpenCassetteId()).Result;

        return PrintEncashmentCheck(userId, userName, userLogin, cassetteId);
    }

    public bool PrintEncashmentCheck(int userId, string userName, string userLogin, long cassetteId)
    {
        _logger.LogInformation("Друк інкасаційного чеку. Інкасатор {0}({1})", userName, userLogin);

        // Refuses at once when the receiver reports a printer state other than Print, before the
        // cassette id is checked.
        if(_paymentsReceiver.PrinterState != PrinterState.Ready)
        {
            _logger.LogInformation("Принтер не готовий до друку, інкасаційний чек не може бути надруковано");

            return false;
        }

        try
        {
            // 0 is taken to mean no cassette was found.
            if (cassetteId == 0)
            {
                _logger.LogInformation("В БД не знайдено касету. Друк інкасаційного чеку неможливий.");

                return false;
            }

            PrintEncashCheck(_checkPrint, userName, userLogin, cassetteId);

            _logger.LogInformation("Друк інкасаційного чеку виконано успішно.");
        }
        catch (PrinterException ex)
        {
            // Printer errors that reach this point are logged and recorded as a printer event; the
            // method still returns true afterwards.
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.StatusCode);

            _mediator.Send(new AddEventLog(EventSource.CheckPrint, EventCode.PrinterCheck));
        }

        return true;
    }

    private void PrintEncashCheck(ICheckPrint checkPrint, string userName, string userLogin, long cassetteId)
    {
        // These three keys are the context the check factory gets to build the receipt template
        // and its parameters.
        var contextParams = new System.Collections.Specialized.StringDictionary
        {
            { "cassette_id", cassetteId.ToString() },
            { "user_name", userName },
            { "user_login", userLogin }
        };

        try
        {
            var checkToPrint =
                _encashmentCheckFactory.Create(contextParams);

            // Prints the receipt as many times as EncashCheckCount says; with 0 or a negative
            // value the check is built but nothing is printed.
            for (var i = 0; i < Settings.PrintersSettings.EncashCheckCount; i++)
            {
                _logger.LogInformation("Друк чеку інкасації #{0}...", i + 1);
                checkPrint.PrintCheck(_paymentsReceiver.Printers, checkToPrint.Template, checkToPrint.Parameters, true, false, true, true);
                _logger.LogInformation("Друк чеку інкасації #{0} завершено", i + 1);
            }
        }
        catch (PrinterException ex)
        {
            _logger.LogError("{0}. Статус: {1}", ex.Message, ex.StatusCode);
        }
        catch (InvalidContextParamsException ex)
        {
            _logger.LogError("{0}. Параметри: {1}",  ex.Message, ex.ContextParams);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    private void UnlockValidator()
    {
        try
        {
            // Null checks at each step mean a missing receiver or validator counts as not blocked.
            if (_paymentsReceiver?.Validator?.IsBlocked ?? false)
            {
                _logger.LogInformation($"Валідатор забдоковано по причні {_paymentsReceiver.Validator.BlockedState}. Розблоковуємо валідатор.");
                _paymentsReceiver.Validator.UnlockValidator();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
}
