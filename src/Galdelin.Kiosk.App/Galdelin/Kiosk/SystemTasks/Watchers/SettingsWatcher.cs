/*
 * After startup, optionally uploads the settings file to head office and re-uploads it on every
 * settings change. It also keeps a Base64URL-encoded XML copy of the settings in local storage,
 * refreshed daily at noon. Initialize sends the file and subscribes to the change events only when
 * the UploadSettingsFileToHO property is true. The backup runs once at start, and every run
 * re-arms the timer for the next noon. A one-slot semaphore serialises uploads from startup and
 * change events, and StopTaskAsync detaches the handlers, disposes the timer and cancels the token
 * the event-triggered uploads start under.
 */
using System;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.SystemTasks.Watchers.Interfaces;
using Galdelin.Kiosk.Utilities.Common.Timers;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using Garvifen.BusinessObjects.Files;
using SettingsConfig;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using Utilities.Base64Helper;

namespace Galdelin.Kiosk.SystemTasks.Watchers;

internal class SettingsWatcher : ISettingsWatcher, IAsyncAfterStartTask
{
    private readonly ILogger<SettingsWatcher> _logger;
    private readonly SettingsManager _settingsManager;
    private readonly StorageManager _storageManager;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    private readonly IUpdatesApiClient _updatesApiClient;

    /// <summary>
    /// Comes from the watcher's own source and is passed to Task.Run in the change handlers. It is
    /// cancelled in StopTaskAsync and is independent of the token given to RunTaskAsync.
    /// </summary>
    protected CancellationToken Token { get; init; }

    protected Settings Settings => _settingsManager.Settings;

    protected Storage Storage => _storageManager.Storage;

    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Capacity one: only one upload runs at a time, and later change events queue behind it
    /// instead of sending concurrently.
    /// </summary>
    private readonly SemaphoreSlim _sendSemaphore = new(1, 1);

    protected LongTimerPeriodic BackupTimer = new();

    public SettingsWatcher(ILogger<SettingsWatcher> logger,
                           SettingsManager settingsManager,
                           StorageManager storageManager,
                           IKioskPropertyProvider kioskPropertyProvider,
                           IUpdatesApiClient updatesApiClient)
    {
        Token = _cts.Token;
        _logger = logger;
        _settingsManager = settingsManager;
        _storageManager = storageManager;
        _kioskPropertyProvider = kioskPropertyProvider;
        _updatesApiClient = updatesApiClient;
    }

    public Task RunTaskAsync(CancellationToken token = default)
    {
        return Initialize(token);
    }

    public async Task StopTaskAsync(CancellationToken token = default)
    {
        try
        {
            // Removing a handler that was never added, as when the upload flag is false, does
            // nothing, so this runs the same either way.
            _settingsManager.SettingIsChangedExternally -= SettingIsChangedExternally;
            _settingsManager.SettingChanged -= SettingChanged;
            Settings.DeviceSettings.PropertyChanged -= DeviceSettingsPropertyChanged;

            BackupTimer.ElapsedAsync -= BackupTimerElapsedAsync;
            await BackupTimer.DisposeAsync();

            // Cancelling prevents change-triggered uploads that have not started yet from
            // starting.
            _cts.Cancel();
            _cts.Dispose();
            await _sendSemaphore.WaitAsync(token);
            _sendSemaphore.Dispose();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    protected async Task Initialize(CancellationToken token = default)
    {
        try
        {
            // Відправляє файл конфігурації на сервер лише в тому випадку, якщо прапорець у налаштуваннях це дозволяє
            if (await _kioskPropertyProvider.GetBoolAsync(KioskPropertyKeys.UploadSettingsFileToHO, false))
            {
                await SendConfigFileToServerAsync(FileChangeSource.OnStartup, token);
                _settingsManager.SettingIsChangedExternally += SettingIsChangedExternally;
                _settingsManager.SettingChanged += SettingChanged;
            }

            // Subscribed regardless of the upload flag.
            Settings.DeviceSettings.PropertyChanged += DeviceSettingsPropertyChanged;

            // Для локального Storage таймаут не потрібен. Тому бекап провадимо раз в день.
            BackupTimer.ElapsedAsync += BackupTimerElapsedAsync;
            // This startup backup is skipped when the last one is less than a day old. Its finally
            // block arms the timer in either case.
            await BackupSettingsInStorage();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    private async Task SendConfigFileToServerAsync(FileChangeSource fileChangeSource,
                                                   CancellationToken token = default)
    {
        // The wait sits outside the try, so the finally block releases only a slot that was
        // actually taken. Cancellation while waiting throws out of the method.
        await _sendSemaphore.WaitAsync(token);

        try
        {
            // The file is read once, before any attempt, so every retry sends the same snapshot
            // even if the file changes during the delays.
            var settingsFile = _settingsManager.FullSettingsPath;

            var fileToSend = new ConfigFile
                             {
                                 FileName = Path.GetFileNameWithoutExtension(settingsFile),
                                 FileExtension  = Path.GetExtension(settingsFile),
                                 FileData = File.ReadAllBytes(settingsFile),
                                 FileChangeSource = fileChangeSource,
                                 SnapshotDateTime = DateTime.Now
                             };

            _logger.LogInformation("Відправка ConfigFile на сервер...");

            // Політика retry: дві повторні спроби із затримкою 15 та 30 секунд
            var retryPolicy = Policy.HandleResult<bool>(empty => !empty)
                                    .WaitAndRetryAsync(sleepDurations: new[] { TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30) },
                                                       onRetryAsync: async (result, timespan, retryCount, context) =>
                                                                     {
                                                                         if (!result.Result)
                                                                         {
                                                                             _logger.LogInformation("Не вдалось відправити ConfigFile. Спроба #{RetryCount}. Наступна через {Delay} секунд.", retryCount, timespan.TotalSeconds);
                                                                         }
                                                                     });

            // Виконуємо завдання з політикою retry
            await retryPolicy.ExecuteAsync(async ct =>
                                           {
                                               try
                                               {
                                                   await _updatesApiClient.SendKioskConfigAsync(fileToSend, ct);
                                                   _logger.LogInformation("ConfigFile успішно відправлено на сервер.");
                                                   return true;
                                               }
                                               catch (OperationCanceledException)
                                               {
                                                   _logger.LogInformation("Відправка ConfigFile скасована.");
                                                   // Rethrown so Polly does not retry a cancelled send.
                                                   // The outer catch logs it.
                                                   throw;
                                               }
                                               catch (Exception e)
                                               {
                                                   _logger.LogError(e, "Помилка під час відправки ConfigFile.");
                                                   // Every other exception is turned into false, which
                                                   // the retry policy handles.
                                                   return false;
                                               }
                                           },
                                           token);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Помилка при надсиланні файлу конфігурації на сервер.");
        }
        finally
        {
            _sendSemaphore.Release();
        }
    }

    private void SettingIsChangedExternally(object? sender, EventArgs e)
    {
        // Fire-and-forget, so the code raising the event is never blocked by the semaphore or the
        // retry delays. Token stops a task that has not yet started and also cancels the send and
        // its retry delays.
        Task.Run(() => SendConfigFileToServerAsync(FileChangeSource.SettingIsChangedExternally, Token), Token);
    }

    private void SettingChanged(object? sender, EventArgs e)
    {
        Task.Run(() => SendConfigFileToServerAsync(FileChangeSource.SettingChanged, Token), Token);
    }

    private void DeviceSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change to PosIpAddress is acted on; all other device settings are ignored here.
        if (e.PropertyName == nameof(Settings.DeviceSettings.PosIpAddress))
        {
            AddPosIpToFirewall();
        }
    }

    private async Task BackupTimerElapsedAsync()
    {
        _logger.LogInformation("Бекап налаштувань у локальне сховище...");
        // Passing true bypasses the one-day check, so a timer firing always writes a backup.
        await BackupSettingsInStorage(true);
        _logger.LogInformation("Бекап налаштувань завершено.");
    }

    private void AddPosIpToFirewall()
    {
    }

    private async Task BackupSettingsInStorage(bool isTimer = false)
    {
        try
        {
            //If less than per day, don't use backup settings
            var lastBackupSettingsTime = Storage.Settings.Value<DateTime>("LastBackupSettingsTime");
            // Example: last backup yesterday at 15:00 and a restart today at 09:00 is only 18
            // hours apart, so the backup is skipped.
            if (!isTimer && lastBackupSettingsTime is not null && lastBackupSettingsTime.Value.AddDays(1) > DateTime.Now)
                return;

            // The backup and its timestamp are both set before a single Save persists them.
            Storage.Settings.SetValue("SettingsBackup", GetSettingsInBase64());
            Storage.Settings.SetValue("LastBackupSettingsTime", DateTime.Now);
            _storageManager.Save();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
        finally
        {
            // Повторний запуск таймера
            await StartBackupTimer();
        }
    }

    private async Task StartBackupTimer()
    {
        var currentTime = DateTime.Now;

        // Якщо зараз до 12:00:00, таймер для наступного запуску об 12:00:00 сьогодні.
        // Якщо зараз після 12:00:00, таймер для наступного запуску о 12:00:00 завтра.
        var nextRunTime = currentTime.Hour < 12
            ? currentTime.Date.AddHours(12)
            : currentTime.Date.AddDays(1).AddHours(12);

        BackupTimer.AlarmTime = nextRunTime;
        await BackupTimer.StartAsync();
    }

    private string GetSettingsInBase64()
    {
        // The settings are serialised to XML and then Base64URL-encoded, so the backup is stored
        // as a single string value.
        var settingsXml = SettingsManager.SerializeToXml(Settings);
        return Base64Helper.Base64URLEncode(settingsXml);
    }
}
