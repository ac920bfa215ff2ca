/*
 * Drives the kiosk's Photino windows: a main window that first shows an initialization page and
 * later the app URL, and an optional chromeless player window on another monitor. Window sizes
 * come from a fixed 1280x1024 design scaled by a zoom percent, and each window is then docked on a
 * monitor picked from 1-based indexes that UI settings store as strings. A PropertyChanged handler
 * on UI settings re-runs sizing and docking and keeps the two windows on different monitors.
 * Closing the main window becomes a delayed async shutdown, and a background timer ends the
 * process if the window never reports creation.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Health;
using Galdelin.Kiosk.App.PhotinoUI.Helpers;
using Galdelin.Kiosk.CommonExtentions.Events;
using Galdelin.Kiosk.Interfaces.UI;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.DI;
using DI = Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces;
using Photino.NET;
using Serilog;
using ILogger = Serilog.ILogger;
using SettingsConfig;
using SettingsConfig.Sections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime;
using System.Runtime.InteropServices;
using ExitReason = global::Interfaces.ExitReason;
using Monitor = Photino.NET.Monitor;

namespace Galdelin.Kiosk.App.PhotinoUI
{
    /// <summary>
    /// Call CreateAndRunWindow first, because most other members use _window without creating it.
    /// That method blocks its caller until the main window closes, so switching, player and restart
    /// calls come from other threads while it runs.
    /// </summary>
    public class WindowManager : IWindowManager, IDisposable
    {
        private static readonly ILogger Logger = Log.ForContext(typeof(WindowManager));

        private readonly string _profilePath;
        private readonly string _appName;
        /// <summary>
        /// The frame is zero-size, so adding it to the scaled design size leaves the main window
        /// exactly the design size times zoom.
        /// </summary>
        private static readonly Size WindowFrame = Size.Empty;
        /// <summary>
        /// This is the reference UI size in pixels that zoom percentages scale; for example, 75%
        /// gives 960x768.
        /// </summary>
        private const int DesignWidth = 1280;
        private const int DesignHeight = 1024;

        private PhotinoWindow _window;
        private PhotinoWindow _player;
        /// <summary>
        /// The flag is static, so OnSwitchedToMainWindow is raised at most once per process, even
        /// across instances or repeated SwitchToMainWindow calls.
        /// </summary>
        private static bool SwitchedToMainWindow = false;
        /// <summary>
        /// _isReadyToClose lets the second, programmatic close pass through the closing handler.
        /// IncloseProcess marks that shutdown has started, so further closes are let through and
        /// main-window resizing is skipped.
        /// </summary>
        private bool _isReadyToClose = false;
        private bool IncloseProcess = false;

        private IFrontendWatchdogExtended _frontendWatchdog;

        protected Settings Settings => SettingsManagerContainer.SettingsManager.Settings;
        protected UISettings UISettings => Settings.UISettings;
        protected HealthSettings HealthSettings => Settings.HealthSettings;

        /// <summary>
        /// The watchdog is resolved on first use and cached after that.
        /// </summary>
        public IFrontendWatchdogExtended FrontendWatchdog => _frontendWatchdog ??= DI.DependencyManager.Resolve<IFrontendWatchdogExtended>();

        /// <summary>
        /// Both indexes are 1-based; an unset or unparsable setting falls back to 1 for the
        /// dispatcher and 2 for the player.
        /// </summary>
        public int DispatcherMonitorIndex => ParseMonitorIndex(UISettings.DispatcherMonitor, 1);
        public int AdvertisementMonitorIndex => ParseMonitorIndex(UISettings.AdvertisementPlayerMonitor, 2);

        // Settings are stored as "(index + 1) | width x height".
        private int ParseMonitorIndex(string monitor, int defValue)
            => int.TryParse(monitor?.Split('|').FirstOrDefault(), out int index)
                ? index
                : defValue;

        /// <summary>
        /// Builds labels in the same "index | WxH" form that ParseMonitorIndex reads; for example,
        /// the second 1920x1080 screen becomes "2 | 1920x1080". Returns an empty list before the
        /// window exists or when reading monitors throws, and every access queries the window
        /// again.
        /// </summary>
        public List<string> Monitors
        {
            get
            {
                try
                {
                    return _window?.Monitors
                        .Select((m, i) => $"{i + 1} | {m.MonitorArea.Width}x{m.MonitorArea.Height}")
                        .ToList()
                        ?? [];
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, ex.Message);
                }

                return [];
            }
        }

        /// <summary>
        /// Counts window references held, not windows on screen; the player's closing handler
        /// clears _player.
        /// </summary>
        public int OpenWindowsCount
        {
            get
            {
                int count = 0;

                if (_window != null)
                {
                    count++;
                }

                if (_player != null)
                {
                    count++;
                }

                return count;
            }
        }

        public event Func<Task> OnSwitchedToMainWindow;

        /// <summary>
        /// Holds per-window profile subfolders keyed by window name, cached so each folder is
        /// created only once; _profilePathsLock guards it.
        /// </summary>
        private readonly Dictionary<string, string> _isolatedProfilePaths = new();
        private readonly object _profilePathsLock = new();

        /// <summary>
        /// CreateAndRunWindow sets this, and the main window's closing handler runs it once after
        /// the deinit page is shown.
        /// </summary>
        private Func<Task> _onShutdownAction;

        /// <summary>
        /// _mainUiZoom is the zoom wanted for the main window, and the Applied fields hold the last
        /// zoom actually set on each window so SetWindowZoom can skip no-op calls. _mainWindowUrl
        /// stays null until SwitchToMainWindow runs, so the init and deinit pages keep their own
        /// size.
        /// </summary>
        private int _mainUiZoom = 100;
        private int _mainAppliedZoom = 100;
        private int _playerAppliedZoom = 100;
        private string _mainWindowUrl;

        // Плеєр: _player дістається навзаєм з кількох потоків (паралельний запуск на моніторах;
        // закриття WebView-боку закриває вікно, а команди Close[Ad]Player приходять з UI-потоку),
        // тому звернення до _player — під одним замком.
        // _playerClosedTcs дає CloseAdPlayerWindow синхронно дочекатись фактичного закриття вікна.
        private readonly object _playerLock = new();
        /// <summary>
        /// A new source is created for each player window, and it is completed by that window's
        /// closing handler or by a failure while opening it.
        /// </summary>
        private TaskCompletionSource<bool> _playerClosedTcs;

        public WindowManager(string appName)
        {
            _appName = appName;
            // HOME is used where it is set, otherwise the local application data folder; the
            // profile is a subfolder named after the app.
            string homePath = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _profilePath = Path.Combine(homePath, appName);

            // Init runs before the settings subscription, so no settings change can reach the
            // positioning code while the profile is being reset.
            Init();
            UISettings.PropertyChanged += new PropertyChangedEventHandler(UISettingsChanged);
        }

        private void Init()
        {
            Logger.Information("Ініціалізація WindowManager.");

            // Points WebKitGTK's XDG cache, data and config folders into the app profile so
            // browser state stays inside the folder that ClearCache manages. Setting them on the
            // process environment affects only this process and the processes it starts
            // afterwards.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                string cachePath = Path.Combine(_profilePath, "Cache");
                string dataPath = Path.Combine(_profilePath, "Data");

                Logger.Information("=== Ініціалізація локальних директорій WebKitGTK ===");
                Logger.Information($"Профільна директорія: {_profilePath}");
                Logger.Information($"Cache: {cachePath}");
                Logger.Information($"Data: {dataPath}");

                Directory.CreateDirectory(cachePath);
                Logger.Information($"Створено/перевірено директорію: {cachePath}");

                Directory.CreateDirectory(dataPath);
                Logger.Information($"Створено/перевірено директорію: {dataPath}");

                Environment.SetEnvironmentVariable("XDG_CACHE_HOME", cachePath);
                Logger.Information($"XDG_CACHE_HOME => {cachePath}");

                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataPath);
                Logger.Information($"XDG_DATA_HOME => {dataPath}");

                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataPath);
                Logger.Information($"XDG_CONFIG_HOME => {dataPath}");

                Logger.Information("=== Виклик очищення глобального кешу WebKitGTK ===");
                // Shared cache folders are emptied before any window is created.
                ClearAllWebKitGtkCache();

                Logger.Information("=== Ініціалізація завершена ===");
            }

            // This runs on every platform after the Linux setup. It deletes the whole profile
            // tree, including the Cache and Data folders just created, and then recreates only the
            // root folder.
            ClearCache();
        }

        /// <summary>
        /// Deletes the profile folder recursively and recreates it empty. Any failure, such as a
        /// file still held open, is logged and swallowed, so the folder may be left partly deleted.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                Logger.Information($"Перевіряю директорію профілю: {_profilePath}");

                if (Directory.Exists(_profilePath))
                {
                    Logger.Information($"Видаляю директорію: {_profilePath}");
                    Directory.Delete(_profilePath, true);
                    Logger.Information($"Успішно видалено: {_profilePath}");
                }
                else
                {
                    Logger.Information($"Директорія {_profilePath} не існує, створюю заново.");
                }

                EnsureProfileDirectory();
                Logger.Information($"Директорія профілю відновлена: {_profilePath}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Не вдалося очистити кеш: {ex.Message}");
            }
        }

        /// <summary>
        /// On Linux, empties ~/.cache/dotnet and ~/.local/share/dotnet but keeps the folders
        /// themselves. Missing folders are skipped. One try block wraps the whole loop, so the
        /// first exception stops all further deletion and is only logged.
        /// </summary>
        public static void ClearAllWebKitGtkCache()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return;
            }

            try
            {
                string homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string[] dotnetCachePaths =
                [
                    Path.Combine(homeDir, ".cache", "dotnet"),
                    Path.Combine(homeDir, ".local", "share", "dotnet"),
                ];

                Logger.Information("=== Початок очищення кешу WebKitGTK ===");
                Logger.Information($"Домашня директорія користувача: {homeDir}");

                foreach (string dotnetCachePath in dotnetCachePaths)
                {
                    Logger.Information($"Перевіряю директорію: {dotnetCachePath}");

                    if (!Directory.Exists(dotnetCachePath))
                    {
                        Logger.Information($"Директорія {dotnetCachePath} не знайдена.");
                        continue;
                    }

                    // Both listings are taken before anything is deleted, so entries are removed
                    // from a fixed snapshot.
                    string[] subDirs = Directory.GetDirectories(dotnetCachePath);
                    string[] files = Directory.GetFiles(dotnetCachePath);

                    foreach (string subDir in subDirs)
                    {
                        Logger.Information($"Видаляю папку: {subDir}");
                        Directory.Delete(subDir, true);
                    }

                    foreach (string file in files)
                    {
                        Logger.Information($"Видаляю файл: {file}");
                        System.IO.File.Delete(file);
                    }

                    Logger.Information($"Вміст директорії {dotnetCachePath} очищено.");
                }

                Logger.Information("=== Очищення кешу завершено ===");
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка при очищенні кешу WebKitGTK: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the profile root; CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public void EnsureProfileDirectory()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Directory.CreateDirectory(_profilePath);
                return;
            }

            Directory.CreateDirectory(_profilePath);
        }

        /// <summary>
        /// Builds the main window, registers its created and closing handlers, starts a creation
        /// watchdog, and then blocks the calling thread in WaitForClose until the window finally
        /// closes. onWindowCreated runs on the thread pool once the native window exists, and
        /// onShutdown is stored for the closing handler.
        /// </summary>
        public void CreateAndRunWindow(Func<Task> onWindowCreated, Func<Task> onShutdown)
        {
            _onShutdownAction = onShutdown;

            Logger.Information("Створення головного вікна.");

            // The window starts chromeless, full-screen and 400x400 centered on the initialization
            // page. The created handler and SwitchToMainWindow apply the real size and position
            // later, and the parent is null because this is the top-level window.
            _window = new PhotinoWindow(null)
                .SetTitle(_appName)
                .SetUseOsDefaultSize(false)
                .SetUseOsDefaultLocation(false)
                .SetSize(new Size(400, 400))
                .Center()
                .SetTopMost(UISettings.Topmost)
                .SetChromeless(true)
                .SetFullScreen(true)
                .SetContextMenuEnabled(false)
                .SetDevToolsEnabled(false)
                .SetTemporaryFilesPath(_profilePath)
                .Load(LoaderHelper.GetInitilizationUrl());

            Logger.Information("Параметри вікна задано, реєструю обробники.");

            // The created handler completes this, and the watchdog below races it against the
            // timeout.
            TaskCompletionSource windowCreated = new();

            _window.RegisterWindowCreatedHandler((sender, e) =>
            {
                // This completes first, before any setup that could throw, so a setup failure
                // never trips the creation watchdog.
                windowCreated.TrySetResult();

                Logger.Information("Вікно створено, налаштовую вікно.");

                try
                {
                    _window.SetBackForwardNavigationGestures(false)
                        .SetZoomControlEnabled(false)
                        .SetSpatialNavigation(false)
                        .ClearCache();

                    // Position.Undefined falls to the switch default and centers the window.
                    // _mainWindowUrl is still null here, so the window keeps its current size.
                    FillDispatcherMonitorIfEmpty();
                    SetPositionOfMainMonitor(Position.Undefined, DispatcherMonitorIndex);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Не вдалося налаштувати вікно після створення");
                }

                Logger.Information("Запускаю ініціалізацію хоста.");

                // Host startup runs off the UI thread so this handler returns at once; exceptions
                // from onWindowCreated are not observed here.
                _ = Task.Run(async () =>
                {
                    await onWindowCreated();
                });
            });

            // Closing takes two passes. The first request is cancelled and turned into the async
            // shutdown below, and the handler's own Close call after shutdown arrives with
            // _isReadyToClose set and is allowed through. Returning true cancels a close, and
            // false lets the window close.
            _window.RegisterWindowClosingHandler((sender, e) =>
            {
                // Закриття системним хрестом провести крізь той самий async-shutdown, що й кнопка Close.
                if (_isReadyToClose || IncloseProcess)
                {
                    return false;
                }

                // Once this is set, any further close request hits the early return above and
                // closes the window at once, and TriggerShutdownUi stops issuing closes.
                IncloseProcess = true;

                // Shows the deinit page in a small centered window; with IncloseProcess set,
                // SetPositionOfMainMonitor below keeps this size.
                _window
                    .SetTitle(_appName)
                    .SetSize(new Size(400, 400))
                    .Center()
                    .SetTemporaryFilesPath(_profilePath)
                    .Load(LoaderHelper.GetDeinitilizationUrl());

                // Resets zoom so the deinit page shows at 100%; ApplyMainUiZoom writes it only if
                // the last applied zoom differs.
                _mainUiZoom = 100;
                ApplyMainUiZoom();
                SetPositionOfMainMonitor(Position.Undefined, DispatcherMonitorIndex);

                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Даємо завантаженню deinit-сторінки показатись перед зупинкою хоста.
                        await Task.Delay(1000);

                        if (_onShutdownAction != null)
                        {
                            await _onShutdownAction();
                        }
                    }
                    finally
                    {
                        // The finally block closes the window even if the shutdown action throws,
                        // so WaitForClose in CreateAndRunWindow always returns. Close goes through
                        // Invoke because this code runs on a pool thread.
                        _isReadyToClose = true;
                        _window.Invoke(() => _window.Close());
                    }
                });

                // Скасовуємо поточне закриття: фінальне пройде повторно вже з _isReadyToClose=true.
                return true;
            });

            // Якщо вікно не створено вчасно — перезапуск застосунку або комп'ютера.
            TimeSpan windowCreationTimeout = TimeSpan.FromMinutes(HealthSettings.WindowCreationTimeoutMinutes);
            // The timeout and the action are read once here, so later settings changes do not
            // affect this watchdog.
            Galdelin.Kiosk.Interfaces.BarcodeReader.Enums.RestartType windowCreationRestartType = HealthSettings.WindowCreationRestartType;

            // If the created handler has not fired within the timeout, this watchdog requests an
            // app or computer restart and then ends the process. For example, with a 2-minute
            // timeout and no created event, after 2 minutes RestartType.Full maps to
            // ComputerShutdown and any other type maps to AppRestart.
            _ = Task.Run(async () =>
            {
                Task completed = await Task.WhenAny(windowCreated.Task, Task.Delay(windowCreationTimeout));
                if (completed == windowCreated.Task)
                {
                    return;
                }

                Logger.Fatal("Вікно не створено за {Timeout}. Дія: {RestartType}.",
                    windowCreationTimeout, windowCreationRestartType);

                ExitReason exitReason = windowCreationRestartType == Galdelin.Kiosk.Interfaces.BarcodeReader.Enums.RestartType.Full
                    ? global::Interfaces.ExitReason.OsReboot
                    : global::Interfaces.ExitReason.Restart;

                // The stop request is best effort: a failure is logged and the process is still
                // terminated below.
                try
                {
                    DispatcherController.OnApplicationStopped(exitReason);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Не вдалося виконати {ExitReason} через DispatcherController", exitReason);
                }

                // Serilog sinks are flushed first because FailFast ends the process at once,
                // without running finally blocks or finalizers.
                Log.CloseAndFlush();

                Environment.FailFast($"Photino window was not created within {windowCreationTimeout}");
            });

            Logger.Information("Запускаю цикл вікна (WaitForClose).");

            // Блокує потік до закриття вікна.
            _window.WaitForClose();

            Logger.Information("Цикл вікна завершено.");
        }

        /// <summary>
        /// Loads the app URL into the existing main window on the UI thread. It resizes the window
        /// to the scaled design size, applies zoom, docks it on the dispatcher monitor and raises
        /// OnSwitchedToMainWindow once. The URL is kept so RestartMainWindow can repeat this, and
        /// errors are logged but not rethrown.
        /// </summary>
        public void SwitchToMainWindow(string localUrl)
        {
            Logger.Information($"SwitchToMainWindow: Завантаження головного вікна з URL: {localUrl}");
            _mainWindowUrl = localUrl;

            // Захищаємо від падінь: переключення на головне вікно не повинно повністю зупиняти хост.
            _window.Invoke(() =>
            {
                try
                {
                    Logger.Information("SwitchToMainWindow: налаштування головного вікна в UI потоці.");
                    // This also stores the computed zoom in _mainUiZoom, or 100 if the size
                    // calculation fails.
                    Size mainWindowSize = GetMainWindowSizeSafe(out _mainUiZoom);

                    _window
                        .SetTitle(_appName) // <-- Повертаємо заголовок
                        .SetSize(mainWindowSize)
                        .Center()
                        .SetTemporaryFilesPath(_profilePath)
                        .SetBackForwardNavigationGestures(false)
                        .SetZoomControlEnabled(false)
                        .SetSpatialNavigation(false)
                        .ClearCache()
                        .Load(localUrl);

                    Logger.Information("SwitchToMainWindow: URL передано у вікно.");

                    // The call is forced so a non-100 zoom is written again for the newly loaded
                    // page, even when it matches the last applied value.
                    ApplyMainUiZoom(force: true);
                    SetPositionOfMainMonitor(UISettings.MainMonitorPosition, DispatcherMonitorIndex);
                    Logger.Information("SwitchToMainWindow: позицію вікна встановлено.");

                    // Повідомляємо, що ми переключилися на головне вікно (ШЛЯХ БЕЗПЕЧНИЙ)
                    InvokeSwitchToMainWindow();
                    Logger.Information("SwitchToMainWindow: завершено.");

                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "SwitchToMainWindow: помилка при перемиканні на головне вікно");
                }
            });

        }

        /// <summary>
        /// Does nothing until SwitchToMainWindow has stored a URL.
        /// </summary>
        public void RestartMainWindow()
        {
            if (_window == null || string.IsNullOrEmpty(_mainWindowUrl))
            {
                return;
            }

            SwitchToMainWindow(_mainWindowUrl);
        }

        /// <summary>
        /// Only restarts a player that is already open. The new player goes to the monitor
        /// currently in settings, which may differ from the one the old player used.
        /// </summary>
        public void RestartAdPlayerWindow()
        {
            if (_player == null)
            {
                return;
            }

            // CloseAdPlayerWindow чекає фактичного закриття (_playerClosedTcs), тож новий
            // плеєр не стартує до того, як старий закрився.
            CloseAdPlayerWindow();
            ShowAdPlayerWindow(AdvertisementMonitorIndex);
        }

        /// <summary>
        /// Restarts the main window first and then the player; each step skips itself when its
        /// window is not set up.
        /// </summary>
        public void RestartWindows()
        {
            RestartMainWindow();
            RestartAdPlayerWindow();
        }

        /// <summary>
        /// Request a UI-owned close from a host-side shutdown without letting it become the
        /// authoritative shutdown by itself. The registered close handler owns callback and exit.
        /// </summary>
        public void TriggerShutdownUi()
        {
            // Skipped while the two-pass shutdown is running; otherwise Close enters the closing
            // handler, which starts that shutdown.
            if (_window == null || IncloseProcess)
            {
                return;
            }

            _window.Close();
        }

        // Кожне вікно має окрему під-директорію профілю.
        private string GetIsolatedProfilePath(string windowKey)
        {
            // Locked because player windows can be opened from several threads. The first call for
            // a key creates the folder, and later calls return the cached path.
            lock (_profilePathsLock)
            {
                if (_isolatedProfilePaths.TryGetValue(windowKey, out var path))
                {
                    return path;
                }

                string isolatedPath = Path.Combine(_profilePath, windowKey);
                Directory.CreateDirectory(isolatedPath);
                _isolatedProfilePaths[windowKey] = isolatedPath;

                return isolatedPath;
            }
        }

        /// <summary>
        /// Opens the player window on the given 1-based monitor inside _window.Invoke, then waits
        /// in the player's WaitForClose until it closes. Errors from the Invoke call and from
        /// window setup are both logged and swallowed.
        /// </summary>
        public void ShowAdPlayerWindow(int monitorIndex = 2)
        {
            // Уже відкритий плеєр = нічого, щоб не створити друге вікно плеєра.
            lock (_playerLock)
            {
                if (_player != null)
                {
                    Logger.Warning("ShowAdPlayerWindow: _player вже існує — пропускаємо повторне створення, щоб не дублювати вікно плеєра.");
                    return;
                }
            }

            try
            {
                _window.Invoke(() =>
                {
                    PhotinoWindow player = null;

                    try
                    {
                        lock (_playerLock)
                        {
                            if (_player != null)
                            {
                                Logger.Warning("ShowAdPlayerWindow: _player вже існує — пропускаємо повторне створення, щоб не дублювати вікно плеєра.");
                                return;
                            }
                        }

                        IReadOnlyList<Monitor> monitors = _window.Monitors;

                        // With zero or one monitor, the player opens only when WideFormatMonitor
                        // is set, and the fallback below then uses the main monitor.
                        if (monitors is { Count: <= 1 } && !UISettings.WideFormatMonitor)
                        {
                            Logger.Warning($"Усистемі знайдено {monitors?.Count}, WideFormatMonitor: {UISettings.WideFormatMonitor}. Пропускаємо відкриття вікна плеєра!");
                            return;
                        }

                        // An index beyond the monitor count falls back to the main monitor; for
                        // example, index 2 with one screen uses the main monitor.
                        Monitor monitor = monitors.Count >= monitorIndex
                            ? monitors[monitorIndex - 1]
                            : _window.MainMonitor;

                        // The player is a child of the main window with its own profile subfolder,
                        // so its browser storage is kept apart from the main window's.
                        player = new PhotinoWindow(_window)
                            .SetTitle("AdPlayer")
                            .SetUseOsDefaultLocation(false)
                            .SetLocation(new Point(monitor.MonitorArea.X, monitor.MonitorArea.Y))
                            .SetUseOsDefaultSize(false)
                            .SetChromeless(true)
                            .SetTopMost(true)
                            .SetContextMenuEnabled(false)
                            .SetDevToolsEnabled(false)
                            .SetTemporaryFilesPath(GetIsolatedProfilePath("AdPlayer"))
                            .SetBackForwardNavigationGestures(false)
                            .SetZoomControlEnabled(false)
                            .SetSpatialNavigation(false)
                            .Load("http://localhost:5000/blazor/player");

                        // The player is published under the lock only after it is built, with its
                        // applied zoom reset to 100 and a fresh TaskCompletionSource that
                        // CloseAdPlayerWindow waits on. RunContinuationsAsynchronously stops
                        // waiters' continuations from running inline inside the closing handler
                        // while it holds the lock.
                        lock (_playerLock)
                        {
                            _player = player;
                            _playerAppliedZoom = 100;
                            _playerClosedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                        }

                        // This runs after _player is set, because UpdateAdPlayerWindowPosition
                        // returns early while _player is null.
                        UpdateAdPlayerWindowPosition(UISettings.SecondMonitorPosition, monitorIndex);

                        // Clears _player only if it still refers to this window, so a newer player
                        // is not dropped, and then signals any waiting CloseAdPlayerWindow.
                        // Returning false lets the close proceed.
                        player.RegisterWindowClosingHandler((sender, e) =>
                        {
                            lock (_playerLock)
                            {
                                if (_player == player)
                                {
                                    _player = null;
                                }

                                _playerClosedTcs?.TrySetResult(true);
                            }

                            return false;
                        });

                        // Blocks here until the player closes.
                        player.WaitForClose();
                    }
                    catch (Exception ex)
                    {
                        // Also releases a waiting CloseAdPlayerWindow if opening failed after
                        // _player was set.
                        Logger.Error(ex, ex.Message);

                        lock (_playerLock)
                        {
                            if (_player == player)
                            {
                                _player = null;
                            }

                            _playerClosedTcs?.TrySetResult(true);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Resizes and docks the open player on the given 1-based monitor; does nothing when either
        /// window is missing.
        /// </summary>
        public void UpdateAdPlayerWindowPosition(Position position, int monitorIndex = 2)
        {
            if (_window == null || _player == null)
            {
                return;
            }

            IReadOnlyList<Monitor> monitors = _window.Monitors;
            Monitor monitor = monitors.Count >= monitorIndex
                ? monitors[monitorIndex - 1]
                : _window.MainMonitor;

            // In full-screen mode the player takes the monitor's pixel size at zoom 100. Otherwise
            // it gets the design size scaled the same way as the main window, with no frame.
            if (UISettings.FullScreenMode)
            {
                // У повноекранному режимі плеєр займає весь монітор без масштабування.
                _player.SetHeight(monitor.MonitorArea.Height).SetWidth(monitor.MonitorArea.Width);
                SetWindowZoom(_player, 100, "AdPlayer", ref _playerAppliedZoom);
            }
            else
            {
                Size windowSize;
                int zoom;

                try
                {
                    windowSize = GetScaledDesignSize(monitor, Size.Empty, "AdPlayer", out zoom);
                }
                catch (Exception ex)
                {
                    // Falls back to 1280x1024 at 100% if the scaling throws.
                    Logger.Error(ex, $"Не вдалося розрахувати масштаб вікна реклами, використовую {DesignWidth}x{DesignHeight} / 100%");
                    windowSize = new Size(DesignWidth, DesignHeight);
                    zoom = 100;
                }

                _player.SetSize(windowSize);
                SetWindowZoom(_player, zoom, "AdPlayer", ref _playerAppliedZoom);
            }

            // Docks the player using the size that was just set.
            SetPositionOfSecondMonitor(position, _player, monitor);
        }

        /// <summary>
        /// Docks the main window on the dispatcher monitor and then moves the player's monitor off
        /// it if needed. The window is resized only after the app URL has loaded and while no
        /// shutdown is running; in any other state it keeps its current size.
        /// </summary>
        private void SetPositionOfMainMonitor(Position position, int monitorIndex)
        {
            if (_window == null)
            {
                return;
            }

            Monitor monitor = GetDispatcherMonitor(monitorIndex);

            var windowSize = _window.Size;
            if (_mainWindowUrl != null && IncloseProcess == false)
            {
                try
                {
                    Size mainWindowSize = GetMainWindowSize(monitor, out int zoom);
                    // SetSize is skipped when the size already matches, though the size is written
                    // again after SetLocation below anyway.
                    if (mainWindowSize.Width != _window.Width || _window.Height != mainWindowSize.Height)
                    {
                        _window.SetSize(mainWindowSize);
                    }

                    windowSize = mainWindowSize;
                    _mainUiZoom = zoom;
                    ApplyMainUiZoom();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Не вдалося застосувати масштаб головного вікна");
                }
            }

            var transitionTable = UISettings.TransitionTable;

            // When the main window docks to the same side as the player, the transition table
            // picks the player's new side; for example, an entry Top→Bottom moves the player to
            // Bottom when the main window goes Top. If there is no entry, the player's position
            // stays unchanged.
            if (position == Settings.UISettings.SecondMonitorPosition)
            {
                var transitionPosition = transitionTable.Find(r => r.CurrentPosition == position)?.TransitionPosition;

                if (transitionPosition.HasValue)
                    UISettings.SecondMonitorPosition = transitionPosition.Value;
            }

            // Position.Undefined and any other unlisted value center the window.
            Point location = position switch
            {
                Position.Top => Helpers.Location.DockToTop(monitor, windowSize.Width, windowSize.Height),
                Position.Bottom => Helpers.Location.DockToBottom(monitor, windowSize.Width, windowSize.Height),
                Position.Left => Helpers.Location.DockToLeft(monitor, windowSize.Width, windowSize.Height),
                Position.Right => Helpers.Location.DockToRight(monitor, windowSize.Width, windowSize.Height),
                _ => Helpers.Location.Center(monitor, windowSize.Width, windowSize.Height),
            };

            // Location is set before size, and the size is written even when it has not changed.
            _window.SetLocation(location);
            _window.SetSize(windowSize);

            // This runs after every main-window positioning, so the player's monitor setting never
            // stays on the dispatcher monitor or on an index that no longer exists.
            TryAdjustAdPlayerMonitorIndexIfNeeded(monitorIndex);
        }

        // DispatcherMonitor — 1-based, з точки зору Photino — 0-based.
        private Monitor GetDispatcherMonitor(int monitorIndex)
        {
            // Falls back to the last monitor when the index is 0, negative or beyond the count;
            // for example, index 3 with two screens picks screen 2. With no monitors listed it
            // uses MainMonitor.
            IReadOnlyList<Monitor> monitors = _window.Monitors ?? [];
            return monitors.Count >= monitorIndex && monitorIndex > 0
                ? monitors[monitorIndex - 1]
                : monitors.Count > 0 ? monitors.Last() : _window.MainMonitor;
        }

        /// <summary>
        /// The main window passes WindowFrame into the scaling, while the player passes Size.Empty.
        /// </summary>
        private Size GetMainWindowSize(Monitor monitor, out int zoom)
            => GetScaledDesignSize(monitor, WindowFrame, "Головне вікно", out zoom);

        /// <summary>
        /// Falls back to 1280x1024 plus the frame at zoom 100 when the monitor lookup or the
        /// scaling throws.
        /// </summary>
        private Size GetMainWindowSizeSafe(out int zoom)
        {
            try
            {
                return GetMainWindowSize(GetDispatcherMonitor(DispatcherMonitorIndex), out zoom);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Не вдалося розрахувати масштаб головного вікна, використовую {DesignWidth}x{DesignHeight} / 100%");
                zoom = 100;
                return new Size(DesignWidth + WindowFrame.Width, DesignHeight + WindowFrame.Height);
            }
        }

        /// <summary>
        /// Returns the design size scaled by zoom, plus the frame. Auto mode fits the design into
        /// the monitor minus the frame: for 1920x1080, min(1.5, 1.0547) is 1.0547, floored to 105%,
        /// which gives 1344x1076 after 1075.2 is rounded up. Manual mode uses UiScale, both modes
        /// clamp to 50..150, and a zero-area monitor in auto mode keeps 100.
        /// </summary>
        private Size GetScaledDesignSize(Monitor monitor, Size frame, string windowName, out int zoom)
        {
            Rectangle area = monitor.MonitorArea;

            if (UISettings.AutoUiScale)
            {
                zoom = 100;
                if (area.Width > 0 && area.Height > 0)
                {
                    double scale = Math.Min((area.Width - frame.Width) / (double)DesignWidth,
                        (area.Height - frame.Height) / (double)DesignHeight);
                    zoom = Math.Clamp((int)Math.Floor(scale * 100), 50, 150);
                }
            }
            else
            {
                zoom = Math.Clamp(UISettings.UiScale, 50, 150);
            }

            // Округлюємо вгору до цілого пікселя, щоб не обрізати межі інтерфейсу
            var designWidth = (int)Math.Ceiling(DesignWidth * zoom / 100.0);
            var designHeight = (int)Math.Ceiling(DesignHeight * zoom / 100.0);
            var windowSize = new Size(designWidth + frame.Width, designHeight + frame.Height);

            Logger.Information("Монітор {Width}x{Height}: {WindowName} {WindowWidth}x{WindowHeight}, масштаб UI {Zoom}% ({Mode}).",
                area.Width, area.Height, windowName, windowSize.Width, windowSize.Height, zoom, UISettings.AutoUiScale ? "авто" : "вручну");

            // An oversized window is only logged and the size is still returned; for example, a
            // manual 150% gives 1920x1536, taller than a 1920x1080 monitor.
            if (area.Width > 0 && area.Height > 0 && (windowSize.Width > area.Width || windowSize.Height > area.Height))
            {
                Logger.Warning("{WindowName} {WindowWidth}x{WindowHeight} більше за монітор {Width}x{Height} — частина інтерфейсу буде за межами екрана. Зменште масштаб UI.",
                    windowName, windowSize.Width, windowSize.Height, area.Width, area.Height);
            }

            return windowSize;
        }

        private void ApplyMainUiZoom(bool force = false)
            => SetWindowZoom(_window, _mainUiZoom, "Головне вікно", ref _mainAppliedZoom, force);

        /// <summary>
        /// Writes the zoom only when it differs from the last applied value, or when forced and not
        /// 100. For example, applied 80, wanted 80 and forced is written again, while applied 100,
        /// wanted 100 and forced is skipped. On failure appliedZoom keeps its old value, so the
        /// next call retries.
        /// </summary>
        private static void SetWindowZoom(PhotinoWindow window, int zoom, string windowName, ref int appliedZoom, bool force = false)
        {
            if (window == null || (zoom == appliedZoom && !(force && zoom != 100)))
            {
                return;
            }

            try
            {
                window.Zoom = zoom;
                appliedZoom = zoom;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Не вдалося встановити масштаб UI {Zoom}% для {WindowName}", zoom, windowName);
            }
        }

        /// <summary>
        /// Docks the given window on a monitor using its current Width and Height.
        /// </summary>
        private void SetPositionOfSecondMonitor(Position position, PhotinoWindow window, Monitor monitor)
        {
            Point location = position switch
            {
                Position.Top => Helpers.Location.DockToTop(monitor, window.Width, window.Height),
                Position.Bottom => Helpers.Location.DockToBottom(monitor, window.Width, window.Height),
                Position.Left => Helpers.Location.DockToLeft(monitor, window.Width, window.Height),
                Position.Right => Helpers.Location.DockToRight(monitor, window.Width, window.Height),
                _ => Helpers.Location.Center(monitor, window.Width, window.Height),
            };

            window.SetLocation(location);
            window.SetSize(window.Width, window.Height);
        }

        /// <summary>
        /// Closes the player and blocks the caller until its closing handler fires or timeoutMs
        /// passes, so a following ShowAdPlayerWindow sees _player cleared. A timeout is only
        /// logged.
        /// </summary>
        public void CloseAdPlayerWindow(int timeoutMs = 5000)
        {
            // Знімок _player/_playerClosedTcs під замком, далі все — уже поза замком.
            PhotinoWindow player;
            TaskCompletionSource<bool> closedTcs;

            lock (_playerLock)
            {
                player = _player;
                closedTcs = _playerClosedTcs;
            }

            if (player == null)
            {
                return;
            }

            try
            {
                // The player is unregistered from the frontend watchdog before it closes; the
                // returned task is not awaited.
                FrontendWatchdog?.UnregisterWindowAsync(BlazorApp.Components.Pages.AdvertisementPlayer.AdvertisementScreen.WindowKey);

                player.Close();

                // Чекаємо фізичного закриття (або таймауту).
                if (closedTcs != null && !closedTcs.Task.Wait(timeoutMs))
                {
                    Logger.Warning($"AdPlayer вікно не підтвердило закриття за {timeoutMs}мс.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
            finally
            {
                // Clears _player even after a timeout or error, but only if no newer player has
                // replaced it.
                lock (_playerLock)
                {
                    if (_player == player)
                    {
                        _player = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the handler; a new delegate for the same method and instance matches the one
        /// added in the constructor.
        /// </summary>
        public void Dispose()
        {
            UISettings.PropertyChanged -= new PropertyChangedEventHandler(UISettingsChanged);
        }

        /// <summary>
        /// Each branch checks one property name. The monitor-position and dispatcher branches call
        /// SetPositionOfMainMonitor directly on the raising thread, while the scale branch moves to
        /// the UI thread through Invoke.
        /// </summary>
        private void UISettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UISettings.MainMonitorPosition))
            {
                SetPositionOfMainMonitor(UISettings.MainMonitorPosition, DispatcherMonitorIndex);
            }

            if (e.PropertyName == nameof(UISettings.DispatcherMonitor))
            {
                SetPositionOfMainMonitor(UISettings.MainMonitorPosition, DispatcherMonitorIndex);
            }

            // Both windows are rescaled and redocked together, because they share the same scale
            // settings.
            if (e.PropertyName == nameof(UISettings.AutoUiScale) || e.PropertyName == nameof(UISettings.UiScale))
            {
                try
                {
                    _window?.Invoke(() =>
                    {
                        SetPositionOfMainMonitor(UISettings.MainMonitorPosition, DispatcherMonitorIndex);
                        UpdateAdPlayerWindowPosition(UISettings.SecondMonitorPosition, AdvertisementMonitorIndex);
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Не вдалося застосувати масштаб інтерфейсу");
                }
            }

            // Keeps the dispatcher off the monitor just chosen for the player.
            if (e.PropertyName == nameof(UISettings.AdvertisementPlayerMonitor))
            {
                try
                {
                    int desiredAdIndex = ParseMonitorIndex(UISettings.AdvertisementPlayerMonitor, 1);
                    // Gives the lowest 1-based index other than the wanted one: 2 when the player
                    // asks for 1, and 1 otherwise. With one monitor it returns the same index.
                    int newDispatcherIndex = ChooseDifferentMonitorIndex(desiredAdIndex);

                    // The dispatcher moves only when it is on the player's monitor, another monitor
                    // exists and it differs from the current one. For example, with three screens,
                    // dispatcher 1 and player set to 1, the new index is 2, so DispatcherMonitor
                    // becomes the label of screen 2. With the player set to 3 and dispatcher on 1
                    // or 2, the dispatcher is not on the player's monitor, so only repositioning
                    // runs.
                    if (DispatcherMonitorIndex == desiredAdIndex && newDispatcherIndex != desiredAdIndex && newDispatcherIndex != DispatcherMonitorIndex)
                    {
                        // Диспетчер автоматично "з'їхав" на інший монітор. Зберігаємо це у налаштування.
                        string monitorString = GetMonitorStringByIndex(newDispatcherIndex);

                        if (!string.IsNullOrEmpty(monitorString))
                        {
                            // Repositioning for the new monitor is left to this handler's
                            // DispatcherMonitor branch when the setting reports the change.
                            UISettings.DispatcherMonitor = monitorString;
                            Logger.Information($"AdvertisementPlayerMonitor changed to {UISettings.AdvertisementPlayerMonitor}; " +
                                            $"DispatcherMonitor switched to {monitorString} (index {newDispatcherIndex}).");
                        }
                    }
                    else
                    {
                        // Форсуємо позицію, щоб Photino показав зміни в реальному часі.
                        SetPositionOfMainMonitor(UISettings.MainMonitorPosition, DispatcherMonitorIndex);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the lowest 1-based index that is not excludedIndex, or excludedIndex itself when
        /// there is no window or fewer than two monitors.
        /// </summary>
        private int ChooseDifferentMonitorIndex(int excludedIndex)
        {
            IReadOnlyList<Monitor> monitors = _window?.Monitors ?? [];
            if (monitors.Count <= 1)
            {
                return excludedIndex;
            }

            for (int i = 1; i <= monitors.Count; i++)
            {
                if (i != excludedIndex)
                {
                    return i;
                }
            }

            return excludedIndex;
        }

        /// <summary>
        /// Reads the player's monitor setting as a 1-based index, defaulting to 1 when it is unset.
        /// </summary>
        private int DispatcherMonitorIndexForAd()
        {
            return ParseMonitorIndex(UISettings.AdvertisementPlayerMonitor, 1);
        }

        /// <summary>
        /// Turns a 1-based index into a stored label, clamped to the list: 0 or less gives the
        /// first monitor, and an index beyond the count gives the last. Returns null when no
        /// monitors are known.
        /// </summary>
        private string GetMonitorStringByIndex(int monitorIndex)
        {
            if (Monitors == null || Monitors.Count == 0)
            {
                return null;
            }

            int i = Math.Max(0, monitorIndex - 1);
            if (i >= Monitors.Count)
            {
                i = Monitors.Count - 1;
            }

            return Monitors[i];
        }

        /// <summary>
        /// Writes the monitor label for the index into settings; the value is null when no monitors
        /// are known.
        /// </summary>
        private void SaveAdPlayerMonitorIndex(int index)
        {
            UISettings.AdvertisementPlayerMonitor = GetMonitorStringByIndex(index);
        }

        /// <summary>
        /// Moves the player's monitor setting off the dispatcher monitor. For example, with two
        /// screens, dispatcher 2 and player 2, the first index other than 2 is 1. With one screen
        /// and dispatcher 1, no other index exists, FirstOrDefault yields 0, and the player is set
        /// to 1 as well.
        /// </summary>
        private void TryAdjustAdPlayerMonitorIndexIfNeeded(int mainMonitorIndex)
        {
            try
            {
                int adMonitorIndex = DispatcherMonitorIndexForAd();

                IReadOnlyList<Monitor> monitors = _window?.Monitors ?? [];
                // There is nothing to choose from before any monitors are known.
                if (monitors.Count == 0)
                {
                    return;
                }


                // Якщо реклама стоїть на тому самому моніторі або монітора більше немає — обираємо інший.
                bool isValidIndex = adMonitorIndex > 0 && adMonitorIndex <= monitors.Count;

                if (!isValidIndex || adMonitorIndex == mainMonitorIndex)
                {
                    int newIndex = Enumerable.Range(1, monitors.Count).FirstOrDefault(i => i != mainMonitorIndex);
                    if (newIndex == 0)
                    {
                        newIndex = 1;
                    }

                    SaveAdPlayerMonitorIndex(newIndex);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// On first run, when the setting is empty, the index resolves to 1, so this stores monitor
        /// 1's label and saves settings. Later index lookups then read a stored value.
        /// </summary>
        private void FillDispatcherMonitorIfEmpty()
        {
            try
            {
                if (string.IsNullOrEmpty(UISettings.DispatcherMonitor))
                {
                    UISettings.DispatcherMonitor = GetMonitorStringByIndex(DispatcherMonitorIndex);
                    SettingsManagerContainer.SettingsManager.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Raises OnSwitchedToMainWindow only on the first switch; restarts of the main window do
        /// not raise it again.
        /// </summary>
        private void InvokeSwitchToMainWindow()
        {
            if (SwitchedToMainWindow)
            {
                return;
            }

            SwitchedToMainWindow = true;
            EventExtensions.InvokeAsyncSerially(OnSwitchedToMainWindow);
        }
    }
}
