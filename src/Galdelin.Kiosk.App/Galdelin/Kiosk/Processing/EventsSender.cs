/*
 * Runs one long-lived background loop per kind of kiosk data, plus one loop that logs memory use.
 * Each loop runs its send method at once, then every 10 seconds, or earlier when a forced run is
 * requested. Every loop shares one cancellation source and the current force signal. The upload
 * loops skip their work while the network is down or no certificate is held. Each send method
 * reads pending records through MediatR or a manager, maps them with AutoMapper and uploads them
 * through the events client. Records are marked as sent only after the upload returns, so a failed
 * upload leaves them pending and they are picked up again on a later pass.
 */
using AutoMapper;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.KioskStatistics;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Interfaces.Certificates;
using Interfaces.Modules;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Statistic;
using SettingsConfig;
using System.Diagnostics;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// Must be started with StartAsync and stopped with StopAsync. Its loops share this instance's
/// fields, and one cancellation source stops them all.
/// </summary>
public class EventsSender : IEventsSender, IHostedService
{
    private readonly IEventsApiClient _eventsApiClient;
    private readonly INetworkDeviceManager _networkDeviceManager;
    /// <summary>
    /// Filled by StartAsync with the ten loop tasks, and awaited together by StopAsync.
    /// </summary>
    private readonly List<Task> _tasks = [];
    private readonly IMediator _mediator;
    private readonly IMapper _mapper;
    private readonly ILogger<EventsSender> _logger;
    private readonly ICertificateAccessor _certificateAccessor;
    private readonly IBillsReturnHistoryManager _billsReturnHistoryManager;
    /// <summary>
    /// Seeded from the clock and the tick count. It is used only to spread traffic uploads over a
    /// random delay.
    /// </summary>
    private readonly System.Random _randomGenerator = new(DateTime.Now.Millisecond ^ Environment.TickCount);
    private readonly ServiceCardRegistrationService _serviceCardRegistrationService;
    /// <summary>
    /// Created in the constructor and cancelled once, in StopAsync. That stops every loop and makes
    /// later forced runs throw.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    protected readonly CancellationToken Token;
    /// <summary>
    /// Normal pause between passes of a loop, after a successful pass or while the kiosk is offline
    /// or has no certificate.
    /// </summary>
    private readonly TimeSpan DefaultSendInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Starts at DateTime.MinValue, so the first enabled pass of LogUsedRam logs at once.
    /// </summary>
    private DateTime _nextLogUsedRam;
    /// <summary>
    /// Read just before and just after each upload, so the logs show how much traffic the operation
    /// added.
    /// </summary>
    protected ulong CurrentInterfaceTrafficUsage => _networkDeviceManager.CurrentInterfaceTrafficUsage;
    protected Settings Settings => _settingsManager.Settings;
    public bool HasCertificate => _certificateAccessor.HasCertificate;
    private readonly SettingsManager _settingsManager;

    public EventsSender(IEventsApiClient eventsApiClient,
        IMediator mediator,
        IMapper mapper,
        ILogger<EventsSender> logger,
        INetworkDeviceManager networkDeviceManager,
        ICertificateAccessor certificateAccessor,
        IBillsReturnHistoryManager billsReturnHistoryManager,
        ServiceCardRegistrationService serviceCardRegistrationService, SettingsManager settingsManager)
    {
        _eventsApiClient = eventsApiClient;
        _mediator = mediator;
        _mapper = mapper;
        _logger = logger;
        _networkDeviceManager = networkDeviceManager;
        _certificateAccessor = certificateAccessor;
        _settingsManager = settingsManager;
        _billsReturnHistoryManager = billsReturnHistoryManager;
        _serviceCardRegistrationService = serviceCardRegistrationService;
        _cancellationTokenSource = new CancellationTokenSource();
        Token = _cancellationTokenSource.Token;
    }

    /// <summary>
    /// Shared wake-up signal for all loops. Each loop waits on whichever instance is current, and a
    /// forced run completes that instance and puts a fresh one in its place. Continuations run
    /// asynchronously, so the caller of a forced run never runs loop code on its own thread.
    /// </summary>
    private TaskCompletionSource<bool> _forceRunTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    ///     Запускает отправку событий на сервер
    /// </summary>
    public void ForceSendEventsToServer()
    {
        // Once StopAsync has cancelled the source, this throws OperationCanceledException instead
        // of waking loops that are already exiting.
        Token.ThrowIfCancellationRequested();
        var oldTcs = _forceRunTcs;
        // The new signal is installed before the old one completes. A loop that wakes and comes
        // back round then waits on an uncompleted signal. If the old one were still current,
        // WhenAny would return at once and the loop would spin without any delay.
        _forceRunTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        oldTcs.TrySetResult(true); // Тільки після заміни!
    }


    /// <summary>
    /// Same as ForceSendEventsToServer, but any exception, such as the one thrown after stop, is
    /// logged rather than thrown.
    /// </summary>
    public void ForceSendEventsToServerSafe()
    {
        try
        {
            ForceSendEventsToServer();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Only starts the loops and returns at once, without awaiting them. Every loop gets the
    /// internal token, not the host token, so only StopAsync ends them.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Инициализация модуля...");
        _tasks.Add(StartNewTask(SendKioskLocksAsync, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendKioskTraffic, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendKioskDevicesAsync, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendEventLogsAsync, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendConnectionSettings, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendKioskStatistic, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendServicesStatistic, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendBillReturnHistory, _cancellationTokenSource.Token));
        _tasks.Add(StartNewTask(SendServiceCardRegistrations, _cancellationTokenSource.Token));
        // The memory loop passes false, so it keeps running while offline or without a
        // certificate.
        _tasks.Add(StartNewTask(LogUsedRam, _cancellationTokenSource.Token, false));
        _logger.LogInformation("Инициализация модуля выполнена");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Cancels all loops first, then waits for them to finish. The source is disposed in finally,
    /// whether the wait succeeded, timed out or failed.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Деініціалізація модуля...");
        _cancellationTokenSource.Cancel();
        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // The linked source follows only the 30-second timeout. If the loops are still running
            // after 30 seconds, WaitAsync throws an OperationCanceledException, which is handled
            // below as a timeout.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token);
            await Task.WhenAll(_tasks).WaitAsync(linkedCts.Token);
            _logger.LogInformation("Деініціалізація модуля успішно виконана.");
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Деініціалізація модуля завершилася по тайм-ауту. Деякі задачі могли не встигнути закритися.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка під час деініціалізації модуля.");
        }
        finally
        {
            _cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Wraps a send method in an endless retry loop. The pause before the next pass depends on how
    /// the last pass ended: 10 seconds after success, while offline, or after a timeout; 1 minute
    /// after a cancellation not caused by stop, or after any other error; 2 minutes when no
    /// certificate was loaded.
    /// </summary>
    private Task StartNewTask(Func<CancellationToken, Task> action,
        CancellationToken cancellationToken,
        bool needCheckConnection = true)
    {
        return Task.Run(async () =>
        {
            // Zero on the first pass, so each loop runs its work right after start.
            var delay = TimeSpan.Zero;

            while (!cancellationToken.IsCancellationRequested)
            {
                // This per-pass source exists only so the pending delay can be cancelled when a
                // forced run wins. It is linked to the stop token, so stopping also ends the
                // delay.
                using var iterationCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                try
                {
                    var currentTcs = _forceRunTcs;
                    var delayTask = Task.Delay(delay, iterationCts.Token);
                    // WhenAny does not throw when the delay is cancelled. It just returns the
                    // cancelled delay task, so stop is detected by the explicit check below.
                    var completedTask = await Task.WhenAny(delayTask, currentTcs.Task);

                    if (ReferenceEquals(completedTask, currentTcs.Task))
                    {
                        // Releases the delay timer when a forced run wakes the loop before the
                        // delay has run out.
                        iterationCts.Cancel();
                    }

                    // Turns a stop that happened during the wait into an
                    // OperationCanceledException, which the filtered catch below turns into break.
                    cancellationToken.ThrowIfCancellationRequested();

                    // When the kiosk is offline or has no certificate, the pass is skipped and
                    // retried after the normal interval. A forced run does not get around this
                    // check.
                    if (needCheckConnection &&
                        (!_networkDeviceManager.IsConnected || !HasCertificate))
                    {
                        delay = DefaultSendInterval;
                        continue;
                    }

                    await action(cancellationToken);
                    delay = DefaultSendInterval;
                    
                }
                catch (TimeoutException)
                {
                    _logger.LogError("Отправка данных неуспешна, повтор через 10 секунд");
                    delay = TimeSpan.FromSeconds(10);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Зупинка модуля
                    break;
                }
                catch (OperationCanceledException)
                {
                    _logger.LogWarning("Відправка скасована.");
                    delay = TimeSpan.FromMinutes(1);
                }
                catch (CertificateNotLoadedException)
                {
                    _logger.LogWarning("Сертифікат не завантажено, наступна спроба за 2 хв.");
                    delay = TimeSpan.FromMinutes(2);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Ошибка при отправке данных, повтор через 1 минуту");
                    delay = TimeSpan.FromMinutes(1);
                }
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Uploads all pending locks in one batch. They are marked by id only after the upload returns,
    /// so if the upload throws, the whole batch stays pending and is sent again on a later pass.
    /// </summary>
    private async Task SendKioskLocksAsync(CancellationToken cancellationToken)
    {
        var kiosksLocks = await _mediator.Send(new GetClosedKioskLocksReadyToSend(), cancellationToken);
        if (kiosksLocks.Count > 0)
        {
            _logger.LogInformation(
                "Відправка незакритих блокувань на сервер... Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            await _eventsApiClient.SendLocksAsync(_mapper.Map<List<KioskLosk>>(kiosksLocks), cancellationToken);
            _logger.LogInformation(
                "Відправку незакритих блокувань на сервер успішно завершено. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            await _mediator.Send(new MarkKioskLocksAsSent(kiosksLocks.Select(x => x.Id).ToArray()), cancellationToken);
        }
    }

    /// <summary>
    /// Uploads traffic records one at a time until the query returns null. The loop ends only
    /// because each record is marked as sent before the next query, so an unmarked record would be
    /// returned again.
    /// </summary>
    private async Task SendKioskTraffic(CancellationToken cancellationToken)
    {
        Galdelin.Kiosk.Data.Model.Kiosks.KioskTraffic kioskTraffic;

        do
        {
            // The cutoff passed to the query is 61 minutes before the current UTC time.
            kioskTraffic = await _mediator.Send(new GetTrafficToSend(DateTime.UtcNow.AddMinutes(-61)), cancellationToken);
            if (kioskTraffic != null)
            {
                // Waits a random 1 to 119 seconds before each record, because the upper bound of
                // Next is exclusive. This delay also honours the stop token.
                await Task.Delay(TimeSpan.FromSeconds(_randomGenerator.Next(1, 120)), cancellationToken);
                _logger.LogInformation(
                    "Відправка обсягу трафіку за період {0} ({1} байт)...  Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                    kioskTraffic.Period, kioskTraffic.Value, CurrentInterfaceTrafficUsage);
                await _eventsApiClient.UpdateTrafficAsync(_mapper.Map<Garvifen.BusinessObjects.Kiosk.KioskTraffic>(kioskTraffic), cancellationToken);
                _logger.LogInformation(
                    "Інформація про трафік за період {0} успішно відправлена на сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                    kioskTraffic.Period, CurrentInterfaceTrafficUsage);
                await _mediator.Send(new MarkTrafficAsSent(kioskTraffic.Id), cancellationToken);
            }
        } while (kioskTraffic != null);
    }

    /// <summary>
    /// Uploads devices one by one but marks them all only after the last upload. If an upload fails
    /// partway, the devices already sent stay pending and are sent again on a later pass.
    /// </summary>
    private async Task SendKioskDevicesAsync(CancellationToken cancellationToken)
    {
        var kioskDevices = await _mediator.Send(new GetKioskDevicesReadyToSend(), cancellationToken);
        if (kioskDevices.Count > 0)
        {
            foreach (var kioskDevice in kioskDevices)
            {
                _logger.LogInformation(
                    "Відправка інформації про новий пристрій ({DeviceModel}) на сервер...  Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                    kioskDevice.Model, CurrentInterfaceTrafficUsage);
                await _eventsApiClient.UpdateDeviceAsync(_mapper.Map<KioskDevices>(kioskDevice), cancellationToken);
                _logger.LogInformation(
                    "Інформація про новий пристрій ({DeviceModel}) успішно відправлена на сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                    kioskDevice.Model, CurrentInterfaceTrafficUsage);
            }

            await _mediator.Send(new MarkKioskDevicesAsSent(kioskDevices.Select(x => x.Id).ToArray()), cancellationToken);
        }
    }

    private async Task SendEventLogsAsync(CancellationToken cancellationToken)
    {
        var eventLogs = await _mediator.Send(new GetEventLogsReadyToSend(), cancellationToken);
        if (eventLogs.Count > 0)
        {
            // The log lists the type of each event, not its id.
            _logger.LogInformation(
                "Відправка подій {EventIds} на сервер... Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                eventLogs.Select(x => x.Type), CurrentInterfaceTrafficUsage);
            await _eventsApiClient.SendLogsAsync(_mapper.Map<List<Garvifen.BusinessObjects.Event.EventLog>>(eventLogs), cancellationToken);
            _logger.LogInformation(
                "Події успішно відправлено на сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            await _mediator.Send(new MarkEventLogsAsSent(eventLogs.Select(x => x.Id).ToArray()), cancellationToken);
        }
    }

    /// <summary>
    /// The query result may be null, which the ?. check treats as nothing to send. Each config is
    /// marked right after its own upload, so a failure partway keeps the progress made so far.
    /// </summary>
    private async Task SendConnectionSettings(CancellationToken cancellationToken)
    {
        var connectionSettingsConfigs = await _mediator.Send(new GetKioskConfigSettingsReadyToSend(), cancellationToken);

        if (connectionSettingsConfigs?.Count > 0)
        {
            _logger.LogInformation(
                "Відправлення інформації про конфігурацію терміналу на сервер... Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            foreach (var connectionSettingsConfig in connectionSettingsConfigs)
            {
                // Checked between items, so a stop during a long list ends the method before the
                // next upload.
                cancellationToken.ThrowIfCancellationRequested();
                await _eventsApiClient.UpdateConnectionHistoryAsync(_mapper.Map<ConnectionSettingsConfig>(connectionSettingsConfig), cancellationToken);
                // The sent time is recorded in local time, not UTC.
                await _mediator.Send(new MarkConfigSettingsAsSent(connectionSettingsConfig.Id, DateTime.Now), cancellationToken);
            }

            _logger.LogInformation(
                "Інформація про конфігурацію терміналу успішно відправлена \u200B\u200Bна сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
        }
    }

    /// <summary>
    /// The fetch is outside the inner try, so fetch errors reach the loop handlers. Upload and mark
    /// errors, including timeouts and cancellation, are logged here instead, and the loop then
    /// treats the pass as a success with the normal 10-second interval.
    /// </summary>
    private async Task SendServicesStatistic(CancellationToken cancellationToken)
    {
        var serviceStatistics = await _mediator.Send(new GetServiceStatisticsReadyToSend(), cancellationToken);

        if (serviceStatistics?.Count > 0)
        {
            _logger.LogInformation(
                "Відправка kiosk statistics... Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            try
            {
                await _eventsApiClient.SendServiceStatisticAsync(_mapper.Map<List<Garvifen.BusinessObjects.Statistic.ServiceStatistic>>(serviceStatistics), cancellationToken);
                // The whole fetched list is passed to the mark request, not just ids, and only
                // after the upload has succeeded.
                await _mediator.Send(new MarkServiceStatisticsAsSent(serviceStatistics), cancellationToken);
                _logger.LogInformation(
                    "Kiosk успішно statistics відправлена на сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                    CurrentInterfaceTrafficUsage);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("SendServicesStatistic скасованo.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
        }
    }

    /// <summary>
    /// Same structure as SendServicesStatistic: fetch errors reach the loop handlers, and upload or
    /// mark errors are logged and swallowed, so the next pass comes after the normal interval.
    /// </summary>
    private async Task SendKioskStatistic(CancellationToken cancellationToken)
    {
        var kioskStatistics = await _mediator.Send(new GetKioskStatisticsReadyToSend(), cancellationToken);

        if (kioskStatistics?.Count > 0)
        {
            _logger.LogInformation(
                "Відправка service statistics... Обсяг трафіку до початку операції: {CurrentInterfaceTrafficUsage}.",
                CurrentInterfaceTrafficUsage);
            try
            {
                await _eventsApiClient.UpdateStatisticAsync(_mapper.Map<List<KioskStatistics>>(kioskStatistics), cancellationToken);
                await _mediator.Send(new MarkKioskStatisticsAsSent(kioskStatistics), cancellationToken);
                _logger.LogInformation(
                    "Service statistics успішно відправлена на сервер. Обсяг трафіку після завершення операції: {CurrentInterfaceTrafficUsage}.",
                    CurrentInterfaceTrafficUsage);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("SendKioskStatistic скасованo.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
        }
    }

    /// <summary>
    /// The fetch is inside the try as well, so every failure of this method is logged here and
    /// never reaches the loop backoff. A null result and an empty list both mean there is nothing
    /// to send.
    /// </summary>
    private async Task SendBillReturnHistory(CancellationToken cancellationToken)
    {
        try
        {
            var history = await _billsReturnHistoryManager.GetReturnBillToHistoryToSendAsync(cancellationToken);

            if (history is { Count: > 0 })
            {
                _logger.LogInformation("Відправка Bills return history...");
                await _eventsApiClient.SendBillReturnHistory(_mapper.Map<List<ReturnBillToHistory>>(history), cancellationToken);
                // Marks by id only after the upload returns, so a failed upload leaves the whole
                // history pending.
                await _billsReturnHistoryManager.MarkReturnBillAsSentAsync(history.Select(x => x.Id), cancellationToken);
                _logger.LogInformation("Bills return history успішно відправлено на сервер.");
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Відправка Bills return history скасована.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка під час відправки історії повернень банкнот.");
        }
    }

    /// <summary>
    /// All work is delegated to the registration service. Its failures are logged here, so the loop
    /// always retries after the normal 10-second interval.
    /// </summary>
    private async Task SendServiceCardRegistrations(CancellationToken cancellationToken)
    {
        try
        {
            await _serviceCardRegistrationService.SendPendingAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Відправка реєстрацій карток входу скасована.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка під час відправки реєстрацій карток входу.");
        }
    }

    /// <summary>
    /// Called every 10 seconds by its loop, but logs only when the setting is on and the next due
    /// time has passed. Settings are read on each call, so changes take effect without a restart.
    /// </summary>
    private async Task LogUsedRam(CancellationToken token)
    {
        try
        {
            if (Settings.LoggerSettings.EnableLogUsedRam && _nextLogUsedRam <= DateTime.Now)
            {
                // Working set bytes are divided by 1,048,576 and shown with two decimals. For
                // example, 157,286,400 bytes is logged as 150.00 MB.
                using var currentProcess = Process.GetCurrentProcess();
                _logger.LogInformation(
                    $"Kiosk.App - виділений об'єм RAM для процесу - {currentProcess.WorkingSet64 / (1024.0 * 1024.0):N2} MB"
                );
                // The interval is in hours and counted from the time of this log. With a value of
                // 0, a log is written on every pass, which is every 10 seconds.
                _nextLogUsedRam = DateTime.Now.AddHours(Settings.LoggerSettings.LogUsedRamInterval);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }
}
