/*
 * Runs a hosted background loop that wakes once a second and, while the network is connected, does
 * three things in order: syncs the clock with the server, reports the entry assembly version once,
 * and performs a planned check-in. The check-in reply decides whether payments may be accepted and
 * which services are on technical break. When these steps run is set by shared DateTime fields:
 * failures push them forward, and ForceCommandFetch and UpdateTime pull them back to now. After a
 * successful check-in, one background batch either refills empty local dictionaries or pulls
 * queued server commands one by one, sending each as a MediatR request. A semaphore-guarded set of
 * fields tracks the running command, so CancelCommandAsync can cancel it from another caller and
 * report the cancel status once.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Details;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Addresses;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Hardware;
using Interfaces;
using Interfaces.Event;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.HardwareInfo;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Service;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Utilities.ExtensionHelpers;
using KioskPropertyKeys = Galdelin.Kiosk.Data.Enums.KioskPropertyKeys;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// The host drives this service through IHostedService: StartAsync starts the loop and StopAsync
/// cancels it. All collaborators come in through the primary constructor.
/// </summary>
public class RemoteController(IMediator mediator,
        IUpdatesApiClient updatesApiClient,
        ILogger<RemoteController> logger,
        INetworkDeviceManager networkDeviceManager,
        IUserActivityService userActivityService,
        IKioskPropertyProvider kioskPropertyProvider,
        ITechnicalBreakService technicalBreakService,
        SettingsManager settingsManager)
    : IRemoteController, IHostedService
{
    /// <summary>
    /// Service-lifetime token source. StopAsync cancels it, which ends the main loop and removes
    /// the CacheChanged subscription registered in Initialize.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    private CancellationToken Token => _cancellationTokenSource.Token;
    /// <summary>
    /// Last AllowReceivePayments value from the server. It is false until the first successful
    /// check-in and is set back to false whenever a check-in returns no result.
    /// </summary>
    private bool _serverAllowReceivePayments;
    private Task _controllerTask;
    private Task _statusSenderTask;

    /// <summary>
    /// Seconds between check-ins, replaced by LoadSettings with the kiosk property value (default
    /// 600). It is also used divided by ten as the retry delay after an empty check-in result, so
    /// 600 gives 60 seconds.
    /// </summary>
    private int _pingFrequency = 10;
    /// <summary>
    /// Both schedule fields start at the current time, so the first loop iterations perform a time
    /// sync and a check-in straight away.
    /// </summary>
    private DateTime _nextPlannedConnect = DateTime.Now;
    private DateTime _nextTimeSynchronize = DateTime.Now;
    private readonly ComputerInfo _computerInfo = new();

    /// <summary>
    /// Default cancel text reported to the server. CancelCommandAsync appends the user ID and login
    /// to it when either is known.
    /// </summary>
    private const string CancelMessageDefault = "Команда скасована на терміналі користувачем";
    /// <summary>
    /// Describe the command now executing. They are read and written only while holding
    /// _commandCancelGate, and are non-null only between StartCommandCancellationAsync and
    /// EndCommandCancellationAsync.
    /// </summary>
    private CancellationTokenSource _commandCts;
    private KioskCommand _runningCommand;
    private string _commandCancelMessage;
    /// <summary>
    /// Status send started by CancelCommandAsync. The command loop awaits it to learn whether the
    /// cancel status was already delivered, so the status is not sent twice.
    /// </summary>
    private Task<bool> _cancelStatusTask;
    /// <summary>
    /// Starts completed so the first check-in can schedule work. DoPlannedConnect starts a new
    /// batch only after this task finishes, so at most one batch runs at a time.
    /// </summary>
    private Task _executeCommandsTask = Task.CompletedTask;
    private readonly SemaphoreSlim _commandCancelGate = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Failure count at which the loop turns payments off, taken from the network settings.
    /// </summary>
    private int MaxUnsuccessfulConnectCount => NetworkSettings.RetryCount;

    /// <summary>
    /// Starts true so the version is sent once per process. It is cleared only after a successful
    /// send, so a failed send is retried on a later loop pass.
    /// </summary>
    private bool _needSendSoftwareVersion = true;
    /// <summary>
    /// Local time just after the last server time sync. UpdateTime compares the current time
    /// against it.
    /// </summary>
    private DateTime _timeUpdateDate;
    /// <summary>
    /// Incremented by StatusCodeException or unexpected errors in ExecuteActionAsync, and reset by
    /// a successful check-in or time sync. Payments stay on only while this is below
    /// MaxUnsuccessfulConnectCount, and are switched back on only when it is zero.
    /// </summary>
    private int _abortiveAttemptsCount;
    /// <summary>
    /// Refresh flags. RemoteControllerThread sets them at startup from empty local table counts,
    /// and ExecuteDefaultCommandsAsync clears them one by one after each refresh succeeds.
    /// </summary>
    private bool _needUpdateServicesInfo;
    private bool _needUpdateUsers;
    private bool _needUpdateKioskProperties;
    private bool _needUpdatePlayList;
    private bool _needUpdateAddressList;
    private bool _needUpdateTranslations;
    private bool _needUpdateSurveys;
    private bool _needUpdatePaymentMethods;
    private bool _needUpdateDetailsDictionary;
    /// <summary>
    /// Starts true, but the startup counting in RemoteControllerThread clears it. It stays true
    /// only if that counting throws before reaching the assignment.
    /// </summary>
    private bool _needUpdateStatistic = true;
    /// <summary>
    /// Latch set by SetSystemTime when called for a delayed start. Once true, every later
    /// SetSystemTime call and every TimeSynchronizerThread sync is skipped, and nothing in this
    /// class resets it.
    /// </summary>
    private bool _isShutdownWithTimeChanging;

    /// <summary>
    /// Read from settingsManager on every access rather than being held in a field.
    /// </summary>
    protected Settings Settings => settingsManager.Settings;
    protected NetworkSettings NetworkSettings => Settings.NetworkSettings;

    public event EventHandler DisableReceivePayments;

    public event EventHandler EnableReceivePayments;

    public event EventHandler KioskPropertiesUpdated;

    public event EventHandler PlayListUpdated;

    public event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;

    public event EventHandler ButtonsInfoUpdated;

    public event EventHandler ButtonsTypeUpdated;

    public event EventHandler UsersUpdated;

    public event EventHandler LanguagesUpdated;

    public event EventHandler StatisticsTypeUpdated;

    public event EventHandler ServiceParamsUpdated;

    /// <summary>
    /// True after the loop last published EnableReceivePayments. Only RemoteControllerThread
    /// changes it.
    /// </summary>
    public bool ReceivePaymentsEnabled { get; private set; }

    /// <summary>
    /// Payment state changes go out as MediatR notifications from the server module (the payments
    /// receiver keeps one flag per module: the server's check-ins here, the unsent payments in the
    /// payments sender). The task returned by Publish is not awaited, so the loop carries on
    /// without waiting for handlers.
    /// </summary>
    private void OnDisableReceivePayments()
    {
        mediator.Publish(new DisableReceivePayments(NotificationModuleType.Server));
    }

    private void OnEnableReceivePayments()
    {
        mediator.Publish(new EnableReceivePayments(NotificationModuleType.Server));
    }

    /// <summary>
    /// Reads the check-in interval in seconds from a kiosk property, with 600 as the default. Any
    /// error also yields 600, so the caller always gets a number.
    /// </summary>
    private async Task<int> GetPingFrequency(CancellationToken cancellationToken)
    {
        try
        {
            return await kioskPropertyProvider.GetIntAsync(KioskPropertyKeys.PingFrequency, 600, default);
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);

            return 600;
        }
    }

    /// <summary>
    /// Called at startup, on every property cache change, and after kiosk properties are refreshed.
    /// It blocks on .Result until the read completes, and keeps the previous _pingFrequency if that
    /// throws.
    /// </summary>
    protected void LoadSettings()
    {
        try
        {
            _pingFrequency = GetPingFrequency(Token).Result;
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
    }

    /// <summary>
    /// Must run before the loop starts so the first check-in uses the configured interval rather
    /// than the field's initial 10.
    /// </summary>
    protected void Initialize()
    {
        LoadSettings();

        kioskPropertyProvider.CacheChanged += LoadSettings;

        Token.Register(() => { kioskPropertyProvider.CacheChanged -= LoadSettings; });
    }

    /// <summary>
    /// Returns as soon as the loop is queued on the thread pool. The loop then runs until StopAsync
    /// cancels the service token.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        logger.LogInformation("Инициализация модуля...");
        Initialize();
        _controllerTask = Task.Run(RemoteControllerThread, _cancellationTokenSource.Token);
        logger.LogInformation("Инициализация модуля выполнена");
    }

    /// <summary>
    /// Cancels the loop, then waits for it within the host's shutdown token. Any exception from
    /// waiting is swallowed so shutdown always returns a completed task; this includes the loop
    /// task ending cancelled because its Task.Delay was cancelled.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        try
        {
            logger.LogInformation("Деинициализация модуля...");
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _controllerTask.Wait(cancellationToken);

            logger.LogInformation("Деинициализация модуля выполнена");
        }
        catch
        {
        }

        return Task.CompletedTask;
    }

    public string ServerMessage { get; set; }

    /// <summary>
    /// Always corrects the time zone first. The clock resync is skipped only when the last sync was
    /// at most one minute ago.
    /// </summary>
    public void UpdateTime()
    {
        SyncTimeZone();
        // Якщо поточне система час більше за час востаннє синхронізації і різниця меньше хвилини, то повторна синхронізація не потрібна.
        if ((DateTime.Now >= _timeUpdateDate) && (DateTime.Now <= _timeUpdateDate + TimeSpan.FromMinutes(1)))
        {
            logger.LogInformation("Повторная синхронизация времени не нужна. Текущее время {0}, время последней синхронизации {1}", DateTime.Now, _timeUpdateDate);

            return;
        }

        // Pulls both schedule fields back to now, so the next loop pass performs a check-in and a
        // server time sync. For example, with the last sync at 10:00:00, a call at 10:00:40 is
        // skipped, while a call at 10:02:00 reschedules.
        logger.LogInformation("запланирована синхронизация времени при следующем выходе на связь. Текущее время {0}, время последней синхронизации {1}", DateTime.Now, _timeUpdateDate);
        _nextPlannedConnect = DateTime.Now;
        _nextTimeSynchronize = DateTime.Now;
    }

    /// <summary>
    /// Either of the two listed Windows zone ids counts as correct. Any other id is replaced with
    /// "FLE Standard Time" on Windows, or with Europe/Kyiv through timedatectl on Linux. Other
    /// platforms only get a warning.
    /// </summary>
    public void SyncTimeZone()
    {
        // Проверка, что часовой пояс не FLE Standard Time
        string[] _timeZones = ["FLE Standard Time", "GTB Standard Time"];
        if (!_timeZones.Contains(TimeZoneInfo.Local.Id))
        {
            logger.LogInformation("Часовий пояс відрізняється. Поточний пояс: " + TimeZoneInfo.Local.Id);

            // Автоматическое определение ОС и установка соответствующего часового пояса
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Установка для Windows
                logger.LogInformation("Установка часового поясу: FLE Standard Time (Windows)");
                Win32.SetSystemTimeZone("FLE Standard Time");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Установка для Linux
                logger.LogInformation("Установка часового поясу: FLE Standard Time (Linux)");
                SetLinuxTimeZone("Europe/Kyiv");
            }
            else
            {
                logger.LogWarning("Операційна система не підтримується для синхронізації часового поясу.");
            }

            logger.LogInformation("Поточний часовий пояс: " + TimeZoneInfo.Local.Id);
        }
        else
        {
            logger.LogInformation("Синхронізація часового поясу не потрібна.");
        }
    }

    /// <summary>
    /// Runs timedatectl through bash with sudo -n, so sudo fails rather than waiting for a
    /// password. Success is judged by exit code 0, stderr is read only on failure, and any
    /// exception is logged and not rethrown.
    /// </summary>
    private void SetLinuxTimeZone(string linuxTimeZone)
    {
        try
        {
            // Создание процесса в Linux для выполнения команды timedatectl
            using var process = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"sudo -n timedatectl set-timezone {linuxTimeZone}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            // Запуск процесса
            process.Start();

            // Закрытие потока, если sudo запрашивает пароль
            try
            {
                process.StandardInput.Close();
            }
            catch
            {
                // Поток уже закрыт, ничего не регистрируем
            }

            // Ожидание завершения выполнения процесса
            process.WaitForExit();

            // Проверка результата выполнения команды
            if (process.ExitCode == 0)
            {
                logger.LogInformation($"Часовий пояс успішно змінено на {linuxTimeZone}.");
            }
            else
            {
                logger.LogError($"Помилка при встановленні часового поясу: {process.StandardError.ReadToEnd()}");
            }
        }
        catch (Exception ex)
        {
            logger.LogError($"Помилка при зміні часового поясу в Linux: {ex.Message}");
        }
    }

    /// <summary>
    /// Makes the next loop pass, within about a second, perform a check-in. That check-in also
    /// pulls commands if the server reports any pending.
    /// </summary>
    public void ForceCommandFetch()
    {
        _nextPlannedConnect = DateTime.Now;
    }

    #region Main controller thread

    /// <summary>
    /// At startup, an empty local table sets the matching refresh flag. If any count fails, every
    /// flag is set, so the first successful check-in reloads everything. After that, the loop polls
    /// once a second until cancelled.
    /// </summary>
    private async Task RemoteControllerThread()
    {
        try
        {
            var servicesCount = await mediator.Send(new GetServicesCount(), _cancellationTokenSource.Token);
            _needUpdateServicesInfo = servicesCount == 0;

            var usersCount = await mediator.Send(new GetUsersCount(), _cancellationTokenSource.Token);
            _needUpdateUsers = usersCount == 0;

            var kioskPropertyCount = await mediator.Send(new GetKioskPropertiesCount(), _cancellationTokenSource.Token);
            _needUpdateKioskProperties = kioskPropertyCount == 0;

            var addressesCount = await mediator.Send(new GetAddressesCount(), _cancellationTokenSource.Token);
            _needUpdateAddressList = addressesCount == 0;

            var translationCount = await mediator.Send(new GetTranslationsCount(), _cancellationTokenSource.Token);
            _needUpdateTranslations = translationCount == 0;

            _needUpdatePlayList = false;

            _needUpdateStatistic = false;

            var paymentMethodsCount = await mediator.Send(new GeveldeNixMethodsCount(), _cancellationTokenSource.Token);
            _needUpdatePaymentMethods = paymentMethodsCount == 0;

            var detailsDictionaryCount = await mediator.Send(new GetDetailsDictionaryCount(), default);
            // The details dictionary is refreshed if either the main or the blacklist dictionary
            // is empty. The blacklist count is queried only when the main count is non-zero.
            _needUpdateDetailsDictionary = detailsDictionaryCount == 0 || await mediator.Send(new GetBlacklistDetailsDictionaryCount(), default) == 0;
        }
        catch (Exception exception)
        {
            // Falls back to refreshing all data. _needUpdateStatistic is left as it is: still true
            // unless the try cleared it before throwing.
            logger.LogError(exception, exception.Message);

            _needUpdateServicesInfo = true;
            _needUpdateUsers = true;
            _needUpdateKioskProperties = true;
            _needUpdatePlayList = true;
            _needUpdateAddressList = true;
            _needUpdateTranslations = true;
            _needUpdateSurveys = true;
            _needUpdatePaymentMethods = true;
            _needUpdateDetailsDictionary = true;
        }

        // Each pass runs time sync, version send and check-in in that order. ExecuteActionAsync
        // skips each step while _nextPlannedConnect is in the future, so a failed time sync also
        // postpones the version send and the check-in.
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            // Throws OperationCanceledException once the service token is cancelled, which ends
            // the loop task.
            await Task.Delay(TimeSpan.FromSeconds(1), _cancellationTokenSource.Token);
            if (networkDeviceManager.IsConnected)
            {
                await ExecuteActionAsync(SynchronizeTimeAsync, _cancellationTokenSource.Token);
                await ExecuteActionAsync(SendSoftVersionAsync, _cancellationTokenSource.Token);
                await ExecuteActionAsync(DoPlannedConnect, _cancellationTokenSource.Token);
                // Payments stay on while the server allows them, failures are below the limit and
                // services are loaded. If any of these fails, acceptance is turned off after the
                // busy wait below.
                if (ReceivePaymentsEnabled)
                {
                    if (_serverAllowReceivePayments && _abortiveAttemptsCount < MaxUnsuccessfulConnectCount && !_needUpdateServicesInfo)
                    {
                        continue;
                    }

                    // Checks PaymentProcessing.IsBusy up to 61 times with one-second pauses, so an
                    // ongoing payment gets about a minute to finish. Acceptance is then disabled
                    // even if it is still busy.
                    for (var count = 0; count <= 60; count++)
                    {
                        if (!PaymentProcessing.IsBusy)
                        {
                            break;
                        }

                        await Task.Delay(1000);
                    }

                    OnDisableReceivePayments();
                    ReceivePaymentsEnabled = false;
                }

                // Re-enabling needs zero failures, which is stricter than staying enabled. With a
                // limit of 3 and one failure, an enabled kiosk stays enabled, but a disabled one
                // waits for a successful check-in to reset the count.
                if (_serverAllowReceivePayments && _abortiveAttemptsCount == 0 && !_needUpdateServicesInfo)
                {
                    OnEnableReceivePayments();
                    ReceivePaymentsEnabled = true;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Builds the check-in payload: last open cassette id, UTC time, computer info (collection
    /// limited to 30 seconds), last touch time, machine and user names, and the current network
    /// interface data when one exists. A null reply forbids payments and retries after
    /// _pingFrequency / 10 seconds in integer division, so 600 gives 60 and 5 gives 0.
    /// </summary>
    private async Task<PlannedConnectResult> DoPlannedConnectInternal(CancellationToken cancellationToken)
    {
        logger.LogInformation("Вихід на зв'язок... Обсяг трафіку до початку операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);
        var lastOpenCassetteId = await mediator.Send(new GetLastOpenCassetteId(), cancellationToken);
        var item = new PlannedConnectArgs(lastOpenCassetteId)
        {
            KioskTimeUtc = DateTime.UtcNow
        };

        item.ComputerInfo = await _computerInfo.GetCurrentDataAsync(TimeSpan.FromSeconds(30), cancellationToken);

        item.LastTouchDate = userActivityService.LastActivity;
        item.MachineName = Environment.MachineName;
        item.UserId = Environment.UserName;

        var currentInterface = networkDeviceManager.CurrentInterface;
        // Interface fields are sent only when an interface is present; otherwise they keep the
        // values given by the PlannedConnectArgs constructor.
        if (currentInterface != null)
        {
            item.ModemSignalQuality = item.SignalQuality = currentInterface.SignalQuality.SafeToInt(int.MaxValue);
            item.Balance = currentInterface.Balance;
            item.CellData = currentInterface.LocationData;
            item.PhoneNumber = currentInterface.PhoneNumber;
            item.NetworkInterfaceType = (byte)currentInterface.InterfaceType;
            item.NetworkInterfaceName = currentInterface.Name;
        }

        var result = await updatesApiClient.DoPlannedConnectAsync(item, cancellationToken);
        if (result == null)
        {
            logger.LogError("Не вдалося отримати PlannedConnectResult. Переводимо термінал в неробочий стан.");
            _serverAllowReceivePayments = false;
            _nextPlannedConnect = DateTime.Now.AddSeconds(_pingFrequency / 10);

            return result;
        }

        logger.LogInformation("Вихід на зв'язок успішний. Обсяг трафіку після завершення операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

        if (result.CommandsCount > 0)
        {
            logger.LogInformation("Кількість не виконаних команд на сервері: {0}", result.CommandsCount);
        }

        // Kept in a public property for other components, and overwritten on every successful
        // check-in. Null or empty means there is no message.
        ServerMessage = result.AllowReceivePaymentsDescrition;
        if (!string.IsNullOrEmpty(ServerMessage))
        {
            logger.LogWarning("Отримано повідомлення з сервера: {0}.", result.AllowReceivePaymentsDescrition);
        }

        // Only updates the shared flag. RemoteControllerThread acts on it within the same pass,
        // after this check-in returns.
        _serverAllowReceivePayments = result.AllowReceivePayments;
        if (!_serverAllowReceivePayments)
        {
            logger.LogWarning("Сервер заборонив приймати платежі на цьому терміналі. Термінал буде переведено у неробочий стан.");
        }

        // The technical break list from every successful check-in is passed on to the technical
        // break service.
        await SetTechnicalBreaksAsync(result.TechnicalBreaksServices, cancellationToken);
        return result;
    }

    /// <summary>
    /// Runs only once _nextPlannedConnect has passed. A null result returns early, keeping the
    /// shorter retry delay set by DoPlannedConnectInternal.
    /// </summary>
    private async Task DoPlannedConnect(CancellationToken cancellationToken)
    {
        if (_nextPlannedConnect >= DateTime.Now)
        {
            return;
        }

        var result = await DoPlannedConnectInternal(cancellationToken);
        if (result == null)
        {
            return;
        }

        // Starts a batch only if none is running, and does not await it. A pending default refresh
        // takes priority, so server commands wait for a later check-in after all refresh flags
        // have been cleared.
        if (_executeCommandsTask.IsCompleted)
        {
            if (_needUpdateAddressList || _needUpdateUsers || _needUpdateKioskProperties ||
                _needUpdateTranslations || _needUpdateServicesInfo || _needUpdatePlayList ||
                _needUpdateStatistic || _needUpdateSurveys || _needUpdatePaymentMethods || _needUpdateDetailsDictionary)
            {
                _executeCommandsTask = ExecuteDefaultCommandsAsync(updatesApiClient, cancellationToken);
            }
            else if (result.CommandsCount > 0)
            {
                _executeCommandsTask = ExecuteCommands(updatesApiClient, cancellationToken);
            }
        }

        // Reaching here counts as a successful contact: the failure count resets and the next
        // check-in is scheduled _pingFrequency seconds from now.
        _abortiveAttemptsCount = 0;
        _nextPlannedConnect = DateTime.Now.AddSeconds(_pingFrequency);
    }

    /// <summary>
    /// Pulls commands one at a time until the server returns null or the service token is
    /// cancelled. A failed or cancelled command does not stop the loop; the next command is
    /// fetched.
    /// </summary>
    private async Task ExecuteCommands(IUpdatesApiClient client, CancellationToken cancellationToken)
    {
        KioskCommand command;
        do
        {
            logger.LogInformation("Отримання команди з сервера... Обсяг трафіку до початку операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

            command = await client.GetCommandAsync(cancellationToken);

            logger.LogInformation("Отримання команди із сервера завершено. Обсяг трафіку після завершення операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

            // In a do-while, continue jumps to the loop condition, so a null command ends the
            // batch.
            if (command == null)
            {
                continue;
            }

            logger.LogInformation("Отримано команду з сервера #{0}. Ідентифікатор команди: {1}", command.KioskCommandID, command.CommandID);

            // Отдельный токен на команду. Линкуется к токену сервиса, чтобы:
            //   Token.Cancel()  - служебный токен отменен терминалом (shutdown) - команда тоже отменяется.
            //   commandCts.Cancel() - срабатывает только ручная отмена из CancelCommandAsync.
            using var commandCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Registered before dispatch so a cancel arriving during execution finds the command.
            // The finally block clears it, so a later cancel request returns false.
            await StartCommandCancellationAsync(command, commandCts);

            try
            {
                // Maps the server command id to a MediatR request. UpdateSurvey and
                // UpdateSurveyDetails build the same request type. An unknown id throws
                // NotImplementedException, which the general catch reports to the server as a
                // failed status carrying that message.
                IBaseRequest request = command.CommandID switch
                {
                    CommandTypeExtensions.UpdateSoftware => new UpdateSoftwareRequest(command),
                    CommandTypeExtensions.RestartSoftware => new RestartSoftwareRequest(command),
                    CommandTypeExtensions.RestartOS => new RestartOSRequest(command),
                    CommandTypeExtensions.UpdateServices => new UpdateServicesRequest(command),
                    CommandTypeExtensions.UpdateUsers => new UpdateUsersRequest(command),
                    CommandTypeExtensions.UpdateKioskProperties => new UpdateKioskPropertiesRequest(command),
                    CommandTypeExtensions.UpdatePlayList => new UpdatePlayListRequest(command),
                    CommandTypeExtensions.SendLogsToServer => new SendLogsToServerRequest(command),
                    CommandTypeExtensions.DownloadFilm => new DownloadFilmRequest(command),
                    CommandTypeExtensions.UpdateAddress => new UpdateAddressRequest(command),
                    CommandTypeExtensions.UpdateStatisticsTypes => new UpdateStatisticsTypesRequest(command),
                    CommandTypeExtensions.UpdateLanguages => new UpdateLanguagesRequest(command),
                    CommandTypeExtensions.ClearCachedRequests => new ClearCachedRequestsRequest(command),
                    CommandTypeExtensions.DownloadBanners => new DownloadBannersRequest(command),
                    CommandTypeExtensions.UpdateSurvey => new UpdateSurveyRequest(command),
                    CommandTypeExtensions.PerformRemoteEncashment => new PerformRemoteEncashmentRequest(command),
                    CommandTypeExtensions.ShutdownOS => new ShutdownOSRequest(command),
                    CommandTypeExtensions.UpdateBillAcceptInfos => new UpdateBillAcceptInfosRequest(command),
                    CommandTypeExtensions.GenerateCertificate => new GenerateCertificateRequest(command),
                    CommandTypeExtensions.ExecuteQuery => new ExecuteQueryRequest(command),
                    CommandTypeExtensions.UpdateSurveyDetails => new UpdateSurveyRequest(command),
                    CommandTypeExtensions.EnableRoute => new EnableRouteRequest(command),
                    CommandTypeExtensions.UpdateSkin => new UpdateSkinRequest(command),
                    CommandTypeExtensions.UpdateCulture => new UpdateCultureRequest(command),
                    CommandTypeExtensions.DisableAuthorizationLock => new DisableAuthorizationLockRequest(command),
                    CommandTypeExtensions.UpdateVirtualPortSecurity => new UpdateVirtualPortSecurityRequest(command),
                    CommandTypeExtensions.ReinitializeValidator => new ReinitializeValidatorRequest(command),
                    CommandTypeExtensions.UpdateKioskConfiguration => new UpdateKioskConfigurationRequest(command),
                    CommandTypeExtensions.EnableFirewall => new EnableFirewallRequest(command),
                    CommandTypeExtensions.PosSettlement => new PosSettlementRequest(command),
                    CommandTypeExtensions.DownloadMultimedia => new DownloadMultimedia(command),
                    CommandTypeExtensions.UpdatePaymentMethods => new UpdatePaymentMethods(command),
                    CommandTypeExtensions.CompileAndRunNetCode => new CompileAndRunNetCode(command),
                    CommandTypeExtensions.StopApp => new StopApp(command),
                    CommandTypeExtensions.UpdateDetailsDictionary => new UpdateDetailsDictionary(command),
                    CommandTypeExtensions.UpdateUiResources => new UpdateUiResources(command),
                    CommandTypeExtensions.UpdateNfcSettings => new UpdateNfсSettings(command),
                    CommandTypeExtensions.ReinitializePrinters => new ReinitializePrinters(command),
                    CommandTypeExtensions.ClearDnsCache => new ClearDnsCache(command),
                    CommandTypeExtensions.UpdateTerminalActivitySettings => new UpdateTerminalActivitySettings(command),
                    CommandTypeExtensions.RunCmdCommand => new RunCmdCommand(command),
                    CommandTypeExtensions.RunExeFile => new RunExeFile(command),
                    CommandTypeExtensions.UpdateAd => new UpdateAd(command),
                    CommandTypeExtensions.CreateNewDbCommand => new CreateNewDBCommand(command),
                    CommandTypeExtensions.GenerateNewPaymentSignKeys => new GenerateNewPaymentSignKeys(command),
                    CommandTypeExtensions.UpdateVirtualTokensBinsList => new UpdateVirtualTokensBinsList(command),
                    CommandTypeExtensions.UpdateService => new UpdateService(command),
                    CommandTypeExtensions.ApplyConfigFileFromServer => new ApplyConfigFileFromServer(command),
                    CommandTypeExtensions.DisableFirewall => new DisableFirewall(command),
                    CommandTypeExtensions.ClearDependencyCache => new ClearDependencyCache(command),
                    CommandTypeExtensions.UpdateTerminalEvaluationSettings => new UpdateTerminalEvaluationSettings(command),
                    CommandTypeExtensions.UpdateWatchdogCommand => new UpdateWatchdogCommand(command),
                    CommandTypeExtensions.CheckDiskCommand => new CheckDiskCommand(command),
                    CommandTypeExtensions.MoveBillsFromPayoutToStacker => new MoveBillsFromPayoutToStacker(command),
                    CommandTypeExtensions.RunAtCommand => new RunATCommand(command),
                    CommandTypeExtensions.RegenerateKioskCertificate => new RegenerateKioskCertificateRequest(command),

                    _ => throw new NotImplementedException("Невідома команда")
                };

                // Handlers get the per-command token, so both service shutdown and a manual cancel
                // reach them.
                await mediator.Send(request, commandCts.Token);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (OperationCanceledException) when (commandCts.IsCancellationRequested)
            {
                // Команда прервана перед выполнением send-dispatch (напр. закачка файла)
                var (message, statusTask) = await TakeCancelStateAsync();
                // The catch filters are checked in order. A service shutdown is swallowed without
                // any status. A manual cancel takes the stored message, and falls back to the
                // default if none was stored.
                message ??= CancelMessageDefault;

                logger.LogWarning("Команду #{0} скасовано: {1}", command.KioskCommandID, message);

                // A status task that completed with true means CancelCommandAsync already
                // delivered the status. If it is missing or returned false, the loop sends the
                // status here instead.
                var sentFromStatusHandler = statusTask != null && await statusTask;
                if (!sentFromStatusHandler)
                {
                    await SendCancelStatusAsync(command, message);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // The failure status is sent without a cancellation token, carrying the exception
                // message as the reason.
                logger.LogError(exception, "Помилка при обробці команди {CommandId}", command.KioskCommandID);
                await mediator.Send(new SendCommandStatusSafeRequest(command, false, exception.Message));
            }
            finally
            {
                // Clears the running-command state even after errors, so the next command starts
                // with fresh cancel fields.
                await EndCommandCancellationAsync();
            }
        } while (command != null && !cancellationToken.IsCancellationRequested);
        
    }

    /// <summary>
    /// Скасування команди, що зараз виконується.
    /// </summary>
    public async Task<bool> CancelCommandAsync(int? userId, string userLogin)
    {
        // An ID of null or 0 counts as missing. For example, userId 5 with no login appends "(ID:
        // 5, логін: -)". If both are missing, the default text is sent unchanged.
        var message = CancelMessageDefault;
        if (userId is not (null or 0) || !string.IsNullOrEmpty(userLogin))
        {
            message += $" (ID: {(userId is not (null or 0) ? userId.Value.ToString() : "-")}, логін: {(string.IsNullOrEmpty(userLogin) ? "-" : userLogin)})";
        }

        // Under the gate, returns false when no command is running. The status send is started
        // before Cancel, and SendCancelStatusAsync copies the command fields before its first
        // await, so the copy is taken before handlers react.
        await _commandCancelGate.WaitAsync();
        try
        {
            if (_commandCts == null || _runningCommand == null)
            {
                return false;
            }

            _commandCancelMessage = message;
            _cancelStatusTask = SendCancelStatusAsync(_runningCommand, message);

            logger.LogWarning("Запит на скасування команди #{0}: {1}", _runningCommand.KioskCommandID, message);

            _commandCts.Cancel();
            return true;
        }
        finally
        {
            _commandCancelGate.Release();
        }
    }

    /// <summary>
    /// Called before each dispatch. It also clears any message or status task left over from the
    /// previous command.
    /// </summary>
    private async Task StartCommandCancellationAsync(KioskCommand command, CancellationTokenSource commandCts)
    {
        await _commandCancelGate.WaitAsync();
        try
        {
            _commandCts = commandCts;
            _runningCommand = command;
            _commandCancelMessage = null;
            _cancelStatusTask = null;
        }
        finally
        {
            _commandCancelGate.Release();
        }
    }

    private async Task EndCommandCancellationAsync()
    {
        await _commandCancelGate.WaitAsync();
        try
        {
            _commandCts = null;
            _runningCommand = null;
            _commandCancelMessage = null;
            _cancelStatusTask = null;
        }
        finally
        {
            _commandCancelGate.Release();
        }
    }

    /// <summary>
    /// Hands the stored message to the command loop once by clearing it, and returns the status
    /// task started by CancelCommandAsync, which may be null.
    /// </summary>
    private async Task<(string message, Task<bool> statusTask)> TakeCancelStateAsync()
    {
        await _commandCancelGate.WaitAsync();
        try
        {
            var message = _commandCancelMessage;
            _commandCancelMessage = null;
            return (message, _cancelStatusTask);
        }
        finally
        {
            _commandCancelGate.Release();
        }
    }

    /// <summary>
    /// Відправка статусу скасування команди на сервер.
    /// </summary>
    private async Task<bool> SendCancelStatusAsync(KioskCommand cancelledCommand, string message)
    {
        // Параметри готуються заздалегідь: до моменту виклику обробник може скасувати оригінальну команду
        var statusCommand = new KioskCommand
        {
            KioskCommandID = cancelledCommand.KioskCommandID,
            KioskID = cancelledCommand.KioskID,
            CommandID = cancelledCommand.CommandID,
            RawArgs = cancelledCommand.RawArgs
        };

        // Returns true only when the send completed without an exception. On false, the command
        // loop sends the status itself. No cancellation token is passed.
        try
        {
            await mediator.Send(new SendCommandStatusSafeRequest(statusCommand, false, message));
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Не вдалося відправити статус скасування команди #{0}", cancelledCommand.KioskCommandID);
            return false;
        }
    }

    #region Default commands

    /// <summary>
    /// Refreshes run in a fixed order, each awaited before the next. Each flag is cleared only
    /// after its request returns, so an exception leaves that flag and all later ones set, to be
    /// retried after a later successful check-in.
    /// </summary>
    private async Task ExecuteDefaultCommandsAsync(IUpdatesApiClient client, CancellationToken cancellationToken)
    {
        if (_needUpdateAddressList)
        {
            await mediator.Send(new UpdateAddressRequest(), cancellationToken);

            _needUpdateAddressList = false;
        }

        if (_needUpdateUsers)
        {
            await mediator.Send(new UpdateUsersRequest(), cancellationToken);

            _needUpdateUsers = false;
        }

        if (_needUpdateKioskProperties)
        {
            await mediator.Send(new UpdateKioskPropertiesRequest(), cancellationToken);

            _needUpdateKioskProperties = false;
            // Reloads the check-in interval right after the properties are refreshed, so the new
            // value applies when DoPlannedConnect schedules the next check-in.
            LoadSettings();
        }

        if (_needUpdateTranslations)
        {
            await mediator.Send(new UpdateLanguagesRequest(), cancellationToken);

            _needUpdateTranslations = false;
        }

        if (_needUpdateServicesInfo)
        {
            await mediator.Send(new UpdateServicesRequest(), cancellationToken);

            // Clearing this flag is one of the conditions the main loop needs before it enables
            // payments.
            _needUpdateServicesInfo = false;
        }

        if (_needUpdatePlayList)
        {
            await mediator.Send(new UpdatePlayListRequest(), cancellationToken);

            _needUpdatePlayList = false;
        }

        if (_needUpdateStatistic)
        {
            await mediator.Send(new UpdateStatisticsTypesRequest(), cancellationToken);

            _needUpdateStatistic = false;
        }

        if (_needUpdateSurveys)
        {
            await mediator.Send(new UpdateSurveyRequest(), cancellationToken);

            _needUpdateSurveys = false;
        }

        if (_needUpdatePaymentMethods)
        {
            await mediator.Send(new UpdatePaymentMethods(), cancellationToken);

            _needUpdatePaymentMethods = false;
        }

        if (_needUpdateDetailsDictionary)
        {
            await mediator.Send(new UpdateDetailsDictionary(), cancellationToken);

            _needUpdateDetailsDictionary = false;
        }
    }

    #endregion

    #region Hardware info stuff

    /// <summary>
    /// Runs only when both the check-in time and the sync time have passed. It sets the clock from
    /// the server, resets the failure count and schedules the next sync one day later; a sync at
    /// 08:00 next runs at 08:00 the following day unless UpdateTime pulls it earlier. Errors
    /// propagate to ExecuteActionAsync.
    /// </summary>
    private async Task SynchronizeTimeAsync(CancellationToken cancellationToken)
    {
        if (_nextPlannedConnect >= DateTime.Now || _nextTimeSynchronize >= DateTime.Now)
        {
            return;
        }

        logger.LogInformation("Синхронізація часу із сервером... Обсяг трафіку до початку операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

        var serverTime = await updatesApiClient.GetServerTimeAsync(cancellationToken);
        logger.LogInformation("Час на сервері: {0}", serverTime);
        var oldSetTime = _timeUpdateDate;
        // Goes through SetSystemTime, so the clock is left alone once the delayed-start latch is
        // set, though the sync is still recorded as done.
        SetSystemTime(serverTime);
        // Taken after the clock change, so the recorded sync time is on the server's clock.
        _timeUpdateDate = DateTime.Now;
        logger.LogInformation("Час попередньої синхронізації {0}. Встановлений час попередньої синхронізації {1}", oldSetTime, _timeUpdateDate);
        logger.LogInformation("Синхронізація часу виконана успішно.");
        _abortiveAttemptsCount = 0;

        _nextTimeSynchronize = DateTime.Now.AddDays(1.0);

        logger.LogInformation("Синхронізація часу із сервером. Обсяг трафіку після завершення операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);
    }

    /// <summary>
    /// Reports the entry assembly's version once per process. On failure the flag stays set and
    /// ExecuteActionAsync reschedules the attempt.
    /// </summary>
    private async Task SendSoftVersionAsync(CancellationToken cancellationToken)
    {
        if (!_needSendSoftwareVersion)
        {
            return;
        }

        logger.LogInformation("Відправка версії ПЗ на сервер... Обсяг трафіку до початку операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

        var versionString = Assembly.GetEntryAssembly().GetName().Version.ToString();

        await updatesApiClient.UpdateSoftwareVersionAsync(versionString, cancellationToken);

        logger.LogInformation("Відправку версії ПЗ на сервер виконано");

        _needSendSoftwareVersion = false;

        logger.LogInformation("Відправка версії ПЗ на сервер. Обсяг трафіку після завершення операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);
    }

    #endregion


    /// <summary>
    /// Every loop step goes through here and is skipped while a check-in is scheduled in the
    /// future. StatusCodeException and unexpected errors count as failures and back off one minute.
    /// CommunicationException backs off 10 seconds and TimeoutException 30 seconds, neither
    /// counting. With a limit of 3, three status-code errors in a row turn payments off.
    /// </summary>
    private async Task ExecuteActionAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken)
    {
        if (_nextPlannedConnect > DateTime.Now)
        {
            return;
        }

        try
        {
            await action.Invoke(cancellationToken);
        }
        catch (StatusCodeException ex)
        {
            logger.LogError(ex.Message);
            _abortiveAttemptsCount++;
            _nextPlannedConnect = DateTime.Now.AddMinutes(1);
        }
        catch (System.ServiceModel.CommunicationException exception)
        {
            logger.LogInformation(exception, "Відправка даних неуспішна, наступна спроба через 10 секунд");
            _nextPlannedConnect = DateTime.Now.AddSeconds(10);
        }
        catch (TimeoutException)
        {
            logger.LogInformation("Відправка даних неуспішна (таймаут), наступна спроба через 10 секунд");
            _nextPlannedConnect = DateTime.Now.AddSeconds(30);
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            _abortiveAttemptsCount++;
            _nextPlannedConnect = DateTime.Now.AddMinutes(1);
        }
    }

    /// <summary>
    /// Обновить время на комьютере на указанное
    /// </summary>
    /// <param name="time">Время, которое необходимо установить</param>
    /// <param name="timeChangeForDelayStart">Признак смены времени для отложенного запуска;
    /// после его установки последующие смены времени игнорируются.</param>
    public void SetSystemTime(DateTime time, bool timeChangeForDelayStart = false)
    {
        // Once the latch is set, every call returns early, including the server syncs made through
        // SynchronizeTimeAsync.
        if (_isShutdownWithTimeChanging)
        {
            return;
        }

        logger.LogInformation("Встановлення часу на: {0:dd.MM.yyyy HH:mm:ss}", time);

        // The latch is set before the clock change, so the call that passes true still applies its
        // own time.
        _isShutdownWithTimeChanging = timeChangeForDelayStart;
        SystemTime.SetSystemTime(time);
    }
    /// <summary>
    /// Синхронизация времени с NTP сервером.
    /// </summary>
    public void UpdateTimeFromNtp(string ntpServer = "time.nist.gov")
    {
        // Runs ntpdate through bash with sudo -n. The host must start with a letter or digit and
        // contain only letters, digits, dots, hyphens and colons before it is put into the shell
        // command; anything else is logged and skipped. The result is only logged.
        try
        {
            logger.LogInformation("Синхронізація часу із NTP сервером: " + ntpServer);

            if (string.IsNullOrEmpty(ntpServer) || !Regex.IsMatch(ntpServer, @"^[A-Za-z0-9][A-Za-z0-9.\-:]*$"))
            {
                logger.LogError("Некоректна адреса NTP сервера.");
                return;
            }

            // Создание процесса для выполнения команды ntpdate
            using var process = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"sudo -n ntpdate {ntpServer}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            // Запуск процесса
            process.Start();

            // Закрытие потока, если sudo запрашивает пароль
            try
            {
                process.StandardInput.Close();
            }
            catch
            {
                // Поток уже закрыт, ничего не регистрируем
            }

            // Ожидание завершения выполнения процесса
            process.WaitForExit();

            // Проверка результата выполнения команды
            if (process.ExitCode == 0)
            {
                logger.LogInformation($"Синхронізація часу виконана успішно із сервером {ntpServer}.");
            }
            else
            {
                logger.LogError($"Помилка при синхронізації часу: {process.StandardError.ReadToEnd()}");
            }
        }
        catch (Exception ex)
        {
            logger.LogError($"Помилка при оновленні часу з NTP сервера: {ex.Message}");
        }
    }


    #region Technical beaks stuff

    /// <summary>
    /// Also called by every successful check-in with the server's list.
    /// </summary>
    public async Task SetTechnicalBreaksAsync(IEnumerable<ServiceTechnicalBreak> technicalBreaksServices, CancellationToken token = default)
    {
        await technicalBreakService.SetServiceInTechnicalBreaksAsync(technicalBreaksServices, token);
    }
    #endregion

    #region Synchronize

    /// <summary>
    /// DoWork handler for SyncUpdateTime. When connected, it fixes the time zone and clock unless
    /// the latch is set. When offline it throws CommunicationException, which BackgroundWorker
    /// passes to the completion callback through its Error property.
    /// </summary>
    public void TimeSynchronizerThread(object sender, EventArgs eventArgs)
    {
        if (networkDeviceManager.IsConnected)
        {
            Action syncTimeAction = ForceSynchronizeTime;
            try
            {
                //time update
                if (!_isShutdownWithTimeChanging)
                {
                    SyncTimeZone();
                    syncTimeAction();
                }
            }
            catch (StatusCodeException e)
            {
                logger.LogError(e.Message);
                // Only status-code errors count as failures here. Communication and timeout errors
                // are logged, and no retry is scheduled in this method.
                _abortiveAttemptsCount++;
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                logger.LogInformation("Надсилання даних неуспішне, повтор через 10 секунд", communicationException);
            }
            catch (TimeoutException)
            {
                logger.LogInformation("Надсилання даних неуспішне (тайм-аут), повтор через 30 секунд");
            }
        }
        else
        {
            throw new System.ServiceModel.CommunicationException("Сервіс синхронізації недоступний");
        }
    }

    /// <summary>
    /// Blocks on the server time and sets the clock through SystemTime directly, so the caller's
    /// latch check is its only guard. Unlike SynchronizeTimeAsync, it leaves _nextTimeSynchronize
    /// unchanged.
    /// </summary>
    private void ForceSynchronizeTime()
    {
        logger.LogInformation("Синхронізація часу з сервером... Обсяг трафіку до початку операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);

        var serverTime = updatesApiClient.GetServerTimeAsync().RunSync();
        logger.LogInformation("Час на сервері: {0}", serverTime);
        var oldSetTime = _timeUpdateDate;
        SystemTime.SetSystemTime(serverTime);
        _timeUpdateDate = DateTime.Now;
        logger.LogInformation("Час попередньої синхронізації: {0}. Встановлений час останньої синхронізації: {1}", oldSetTime, _timeUpdateDate);
        logger.LogInformation("Синхронізація часу з сервером успішно виконана");
        _abortiveAttemptsCount = 0;

        logger.LogInformation("Синхронізація часу з сервером. Обсяг трафіку після завершення операції: {0}", networkDeviceManager.CurrentInterfaceTrafficUsage);
    }

    /// <summary>
    /// Returns at once. The caller's callback runs when TimeSynchronizerThread ends and receives
    /// any exception it threw. A new worker is created on every call.
    /// </summary>
    public void SyncUpdateTime(RunWorkerCompletedEventHandler callback)
    {
        var backgroundWorker = new BackgroundWorker();

        backgroundWorker.DoWork += TimeSynchronizerThread;

        backgroundWorker.RunWorkerCompleted += callback;

        backgroundWorker.RunWorkerAsync();
    }

    #endregion
}
