/*
 * Drives the kiosk's ordered shutdown and what follows it. ShutdownDispatcher records one exit
 * reason, waits briefly for payment processing to go idle, and then hands UI teardown and host
 * stop to the shutdown coordinator. OnApplicationStopped runs after the host has stopped. It reads
 * the stored reason, or a reason passed in, and chooses an app restart, an OS reboot, a power-off,
 * a timed wake-up or a delayed start. It then writes a console line for the Electron shell. Both
 * methods share the static _exitCode, so the reason set by the first call decides what the second
 * one does.
 */
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces;
using Microsoft.Extensions.Hosting;
using Serilog;
using ILogger = Serilog.ILogger;
using SettingsConfig;
using System.Runtime.InteropServices;
using Utilities;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Interfaces.UI;

namespace Galdelin.Kiosk.Utilities;

public static class DispatcherController
{
    /// <summary>
    /// Null until the first shutdown request. Any non-null value makes later ShutdownDispatcher
    /// calls be ignored.
    /// </summary>
    private static ExitReason? _exitCode;

    private static readonly IHostApplicationLifetime _appLifetime = DependencyManager.Resolve<IHostApplicationLifetime>();
    private static readonly IWindowManager _windowManager = DependencyManager.Resolve<IWindowManager>();
    private static readonly SettingsManager _settingsManager = DependencyManager.Resolve<SettingsManager>();
    private static readonly IRemoteController _remoteController = DependencyManager.Resolve<IRemoteController>();
    private static readonly IAppShutdownCoordinator _appShutdownCoordinator = DependencyManager.Resolve<IAppShutdownCoordinator>();
    private static readonly ILogger Logger = Log.ForContext(typeof(DispatcherController));

    /// <summary>
    /// Blocks the calling thread for up to 30 seconds while payments finish. The actual stop is
    /// delayed by the coordinator, not performed here.
    /// </summary>
    public static void ShutdownDispatcher(
        ExitReason exitCode,
        bool needWaiveldeNixProcessing = true)
    {
        // Only the first request wins. For example, OsShutdown followed by Restart still ends
        // in OsShutdown.
        if (_exitCode is not null)
        {
            Logger.Warning("Програма в процесі завершення по причині {0}. Запит на звершення буде проігноровано.",
                exitCode);
            return;
        }
        _exitCode = exitCode;

        // Polls once a second. A payment that stays busy for 4.5 s makes five passes, so waitTime
        // reaches 5000 and the log reports 5 sec.
        const int checkAccountDelayOutTimeout = 30 * 1000;
        int waitTime = 0;
        // With needWaiveldeNixProcessing false the loop is skipped, waitTime stays 0 and no wait
        // is logged.
        while (needWaiveldeNixProcessing && (PaymentProcessing.IsBusy && waitTime < checkAccountDelayOutTimeout))
        {
            Thread.Sleep(1000);
            waitTime += 1000;
        }

        if (waitTime > 0)
        {
            Logger.Error("Час очікування обробки команди {0} сек.", waitTime / 1000);
        }

        // Still busy after 30 s: shutdown goes ahead anyway and is only logged.
        if (PaymentProcessing.IsBusy)
        {
            Logger.Error("Потік обробки платежів зайнятий, примусово виконуємо команду {0}", exitCode);
        }
        // The coordinator receives callbacks rather than performing them here, so the UI shutdown
        // and the StopApplication call happen under its control, with a 15-second delay.
        _appShutdownCoordinator.InitiateShutdown(
            triggerUiAction: () =>
            {
                _windowManager.TriggerShutdownUi();
            },
            fallbackAction: () =>
            {
                _appLifetime.StopApplication();
            },
            delay: TimeSpan.FromSeconds(15)
        );
    }

    /// <summary>
    /// An explicit exitReason overrides whatever ShutdownDispatcher stored. If both are null, no
    /// switch branch runs and the Electron line falls back to relaunch.
    /// </summary>
    public static void OnApplicationStopped(ExitReason? exitReason = null)
    {
        if (exitReason.HasValue)
        {
            _exitCode = exitReason.Value;
        }
        switch (_exitCode)
        {
            case ExitReason.Restart:
                Logger.Information("Kiosk.App перезапуск ПЗ...");
                try
                {
                    // The restarter gets 5 seconds here and 10 for FatalError. Failure to launch
                    // it is only logged, so shutdown still completes.
                    RestartHelper.RunRestartWatcher(5, _exitCode);
                }
                catch (Exception e)
                {
                    Logger.Error(e, e.Message);
                }

                break;

            case ExitReason.RestartAfterUpdate:
                Logger.Information("Kiosk.App перезапуск ПЗ після оновлення...");
                try
                {
                    RestartHelper.RunRestartWatcher(5, _exitCode);
                }
                catch (Exception e)
                {
                    Logger.Error(e, e.Message);
                }

                break;

            case ExitReason.OsReboot:
                Logger.Information("Kiosk.App перезавантаження ОС...");
                // The reboot request is followed by backstops, because the process may keep
                // running if the OS has not rebooted yet.
                SystemController.ExitSystem(RestartOptions.Reboot, true);
                StartRebootControlTimer();
                break;

            case ExitReason.OsShutdown:
                Logger.Information("Вимкнення терміналу...");
                SystemController.ExitSystem(RestartOptions.ShutDown, true);
                break;

            case ExitReason.OsShutdownAndWakeUpOnTime:
                // Counts minutes from local midnight today, so 1500 minutes gives 01:00 tomorrow
                // and 300 gives 05:00 today.
                var wakeUpDateTime =
                    DateTime.Today.AddMinutes(_settingsManager.Settings.NetworkSettings
                        .BiosRestartMinutesTimespan); //time in the future
                // The wake time is passed in UTC form before the terminal is powered off.
                var utcWakeUpDateTime = wakeUpDateTime.ToUniversalTime();
                SystemTime.SetSystemTimeWithSetRtcToLocalTime(utcWakeUpDateTime, true);
                Logger.Information("Вимкнення терміналу із пробудження за деякий час...");
                SystemController.ExitSystem(RestartOptions.ShutDown, true);
                break;

            case ExitReason.ShutdownWithDelayStart:
                Logger.Information("Вимкнення терміналу з відкладеним запуском через 30хв...");
                // The branch logs a 30-minute delay. That figure comes from RunDelayStart's
                // 1800-second restarter timeout or from the watchdog pause.
                RestartHelper.RunDelayStart();
                break;

            case ExitReason.FatalError:
                Logger.Information("Kiosk.App перезапуск по причині FatalError...");
                try
                {
                    RestartHelper.RunRestartWatcher(10, _exitCode);
                }
                catch (Exception e)
                {
                    Logger.Error(e, e.Message);
                }

                break;
        }

        // A null reason is reported as Restart, so Electron is told to relaunch.
        SendElecronSignal(_exitCode ?? ExitReason.Restart);

        Logger.Information("Kiosk.App завершив роботу.");

        Console.WriteLine("Kiosk.App stopped.");
    }

    /// <summary>
    /// Two independent reboot retries: a detached OS command after 60 s, and a timer that repeats
    /// the reboot request every minute for as long as this process lives.
    /// </summary>
    private static void StartRebootControlTimer()
    {
        StartRebootWatchdog();

        // AutoReset true makes the timer fire every minute, not just once.
        var timer = new System.Timers.Timer(TimeSpan.FromMinutes(1));
        timer.Elapsed += (_, _) => SystemController.ExitSystem(RestartOptions.Reboot, true);
        timer.AutoReset = true;
        timer.Start();
    }

    private static void StartRebootWatchdog()
    {
        // The command is backgrounded inside bash, so the reboot fires 60 s later even after this
        // process exits. It uses sudo, so passwordless reboot rights are required.
        if (OperatingSystem.IsLinux())
        {
            var shellCommand = "(sleep 60 && sudo systemctl reboot -f) &";
            Logger.Information("Run: " + shellCommand);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/bin/bash", $"-c \"{shellCommand}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
        else if (OperatingSystem.IsWindows())
        {
            // Waits 60 seconds and then forces an immediate restart. On platforms that are neither
            // Linux nor Windows nothing is started.
            var cmd = "cmd /c \"timeout 60 && shutdown /r /f /t 0\"";
            Logger.Information("Run: " + cmd);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd", cmd)
            {
                UseShellExecute = true,
                CreateNoWindow = true
            });
        }
    }

    /// <summary>
    /// Send signals
    /// </summary>
    private static void SendElecronSignal(ExitReason exitCode)
    {
        // RestartAfterUpdate and FatalError print no Electron line. OsShutdownAndWakeUpOnTime and
        // ShutdownWithDelayStart are reported as a shutdown, not a relaunch.
        switch (exitCode)
        {
            case ExitReason.Restart:
                Console.WriteLine("Electron: app.relaunch");
                break;

            case ExitReason.OsReboot or ExitReason.OsShutdown or ExitReason.OsShutdownAndWakeUpOnTime or ExitReason.ShutdownWithDelayStart:
                Console.WriteLine("Electron: app.shut_down");
                break;
        }
    }
}
