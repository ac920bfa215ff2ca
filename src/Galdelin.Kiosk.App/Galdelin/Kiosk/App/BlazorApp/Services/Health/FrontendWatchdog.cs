/*
 * Detects frozen UI windows by heartbeats that each window's browser script sends through JS
 * interop. A window is registered with a JS reference to this service and then calls
 * FrontendHeartbeat, which stamps the time and clears its missed count. Every 60 seconds a
 * background loop checks every registered window; each silent one gets its missed count raised and
 * OnFreezeOccurred, and once silence reaches 180 seconds and 3 misses, OnFreezeDetected fires and
 * the window's state is reset. All state lives in concurrent dictionaries keyed by window key,
 * shared by JS callbacks and the loop.
 */
using Galdelin.Kiosk.Common.Interfaces.Health;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using SettingsConfig;
using System.Collections.Concurrent;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health;

public class FrontendWatchdog : BackgroundService, IFrontendWatchdogExtended
{
    // Вікна надсилають сигнал раз на хвилину; вікно, що мовчить щонайменше 180 с і пропустило 3 сигнали, вважається завислим.

    private const int CHECK_INTERVAL_MS = 60 * 1000; // 60 секунд
    /// <summary>
    /// Silence length in seconds needed, together with the miss count, to call a window frozen.
    /// </summary>
    private const double FREEZE_THRESHOLD_SECONDS = 180.0;
    private const int MAX_MISSED_PINGS = 3;

    private readonly ILogger<FrontendWatchdog> _logger;
    private readonly SettingsManager _settingsManager;

    protected SettingsConfig.Settings Settings => _settingsManager.Settings;
    /// <summary>
    /// Read on every access, so changing EnableFrontendWatchdog affects later registrations without
    /// a restart.
    /// </summary>
    protected Galdelin.Kiosk.Modules.SettingsConfig.Sections.HealthSettings HealthSettings => Settings.HealthSettings;

    /// <summary>
    /// Raised once per confirmed freeze, after which the window's count and time are reset.
    /// </summary>
    public event Func<string, Task>? OnFreezeDetected;

    // Вікно пропустило сигнал, але ще не вважається завислим.
    public event Func<string, Task>? OnFreezeOccurred;

    /// <summary>
    /// Last heartbeat per window, as UTC DateTime ticks.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _windowHeartbeats = [];
    private readonly ConcurrentDictionary<string, int> _windowMissedCounters = [];
    /// <summary>
    /// False marks an unregistered window; entries stay in the dictionary and the loop skips them.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _registeredWindows = [];
    private readonly ConcurrentDictionary<string, DotNetObjectReference<FrontendWatchdog>> _windowObjRefs = [];
    
    private DotNetObjectReference<FrontendWatchdog> _objRef;

    public FrontendWatchdog(ILogger<FrontendWatchdog> logger, SettingsManager settingsManager)
    {
        _logger = logger;
        _settingsManager = settingsManager;
        _objRef = DotNetObjectReference.Create(this);
    }

    /// <summary>
    /// With the watchdog disabled nothing is stored, so the loop never checks that window.
    /// </summary>
    public async Task RegisterWindowAsync(string windowKey, IJSRuntime windowJsRuntime)
    {
        if ( !HealthSettings.EnableFrontendWatchdog )
        {
            return;
        }

        // При повторній реєстрації лише логуємо попередню кількість пропусків; стан вікна скидається.
        if ( _windowMissedCounters.TryGetValue(windowKey, out var prev) )
        {
            if ( prev > 0 )
            {
                _logger.LogInformation($"Перереєстрація вікна '{windowKey}'. Старий стан перетирається. Попередня кількість пропусків: {prev}.");
            }
        }
        else
        {
            _logger.LogInformation($"Реєстрація нового вікна '{windowKey}'.");
        }

        // The heartbeat is stamped before the JS call so a fresh window is not counted as silent
        // at the next check.
        _windowHeartbeats[windowKey] = DateTime.UtcNow.Ticks;
        _windowMissedCounters[windowKey] = 0;

        try
        {
            // A reference already held under the same key is disposed before the new one replaces
            // it.
            if ( _windowObjRefs.TryRemove(windowKey, out var oldRef) )
            {
                oldRef.Dispose();
            }

            var objRef = DotNetObjectReference.Create(this);
            _windowObjRefs[windowKey] = objRef;

            // The script receives the reference, the key and the 60,000 ms interval; the window is
            // marked registered only after this call returns, so a failed call logs an error and
            // sets no flag.
            await windowJsRuntime.InvokeVoidAsync("registerWatchdogInstance", objRef, windowKey, CHECK_INTERVAL_MS);
            _registeredWindows[windowKey] = true;
        } 
        catch ( Exception ex )
        {
            _logger.LogError(ex, $"Не вдалося підключити JS для вікна {windowKey}: {ex.Message}");
        }
    }

    /// <summary>
    /// Keeps the heartbeat entry and clears the count; exceptions are logged and the returned task
    /// always completes successfully.
    /// </summary>
    public Task UnregisterWindowAsync(string windowKey)
    {
        try
        {
            _registeredWindows[windowKey] = false;
            _windowMissedCounters[windowKey] = 0;
            
            if ( _windowObjRefs.TryRemove(windowKey, out var objRef) )
            {
                objRef.Dispose();
            }
        }
        catch ( Exception ex )
        {
            _logger.LogError(ex, $"Не вдалося відключити JS для вікна {windowKey}: {ex.Message}");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called from the browser under the name "FrontendHeartbeat"; an unknown key still gets a
    /// heartbeat and count stored, but the loop checks it only once it is registered.
    /// </summary>
    [JSInvokable("FrontendHeartbeat")]
    public async Task FrontendHeartbeat(string windowKey)
    {
        // Якщо вікно раніше пропускало сигнали, логуємо відновлення його роботи.

        if ( _windowMissedCounters.TryGetValue(windowKey, out var prevMissed) && prevMissed > 0 )
        {
            _logger.LogInformation($"Вікно '{windowKey}' ВІДНОВИЛО роботу після {prevMissed} пропусків.");
        }

        _logger.LogDebug($"FrontendHeartbeat: {windowKey}");
        _windowMissedCounters[windowKey] = 0;
        _windowHeartbeats[windowKey] = DateTime.UtcNow.Ticks;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Cancellation during either delay throws out of this method and ends the loop.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Даємо інтерфейсу піднятися і виконати перші реєстрації.
        await Task.Delay(3000, stoppingToken);

        while ( !stoppingToken.IsCancellationRequested )
        {
            await Task.Delay(CHECK_INTERVAL_MS, stoppingToken);

            foreach ( var kvp in _registeredWindows )
            {
                var windowKey = kvp.Key;
                if ( !kvp.Value ) continue;

                if ( !_windowHeartbeats.TryGetValue(windowKey, out var lastHb) ) continue;

                var sec = (DateTime.UtcNow.Ticks - lastHb) / (double)TimeSpan.TicksPerSecond;
                // 60 − 0.1 = 59.9 s, so a heartbeat that arrives slightly later than one interval
                // still counts as missed.
                const double missedThresholdSeconds = CHECK_INTERVAL_MS / 1000.0 - 0.1; // допуск на дриф таймера браузера.
                if ( sec < missedThresholdSeconds ) continue;

                // If a window falls silent just after a check, the next checks see about 60, 120
                // and 180 s with counts 1, 2 and 3; if the third sees 179.9 s, the freeze is
                // raised on the fourth with count 4.
                _windowMissedCounters.AddOrUpdate(windowKey, 1, (_, current) => current + 1);
                var missedCount = _windowMissedCounters[windowKey];
                _logger.LogWarning($"Попередження: Вікно '{windowKey}' пропустило сигнал! Пропусків: {missedCount}. Мовчить: {sec:F1} сек.");

                if ( sec >= FREEZE_THRESHOLD_SECONDS && missedCount >= MAX_MISSED_PINGS )
                {
                    _logger.LogCritical($"Вікно '{windowKey}' зависло! (Пропущено {missedCount} сигнали, мовчить >= {FREEZE_THRESHOLD_SECONDS} сек). Сповіщаємо підписників.");
                    await RaiseFreezeDetectedAsync(windowKey);
                    _logger.LogInformation($"[Вікно '{windowKey}' успішно надіслано на відновлення інтерфейсу.");

                    // Після фіксації зависання скидаємо лічильник пропусків і час останнього сигналу,
                    // щоб наступне зависання визначалося заново.
                    _logger.LogInformation($"Скидання лічильника пропусків для вікна '{windowKey}' після фіксації зависання. Попереднє значення: {missedCount}, скинуто до 0.");
                    // Both resets mean the next freeze of this window again needs 180 s of silence
                    // and 3 more misses.
                    _windowMissedCounters[windowKey] = 0;
                    _windowHeartbeats[windowKey] = DateTime.UtcNow.Ticks;
                }
                else
                {
                    // Raised on every silent check that does not confirm a freeze.
                    await RaiseFreezeOccurredAsync(windowKey);
                }
            }
        }
    }

    private async Task RaiseFreezeDetectedAsync(string windowKey)
    {
        // Handlers run one after another inside the loop, so a slow handler delays checks of the
        // remaining windows; an exception in one is logged and the rest still run.
        var invocationList = OnFreezeDetected?.GetInvocationList();
        if ( invocationList is null )
        {
            return;
        }

        foreach ( Func<string, Task> handler in invocationList )
        {
            try
            {
                await handler(windowKey);
            } 
            catch ( Exception ex )
            {
                _logger.LogError(ex, $"Помилка під час обробки події зависання для вікна {windowKey}");
            }
        }
    }

    private async Task RaiseFreezeOccurredAsync(string windowKey)
    {
        var invocationList = OnFreezeOccurred?.GetInvocationList();
        if ( invocationList is null )
        {
            return;
        }

        foreach ( Func<string, Task> handler in invocationList )
        {
            try
            {
                await handler(windowKey);
            } 
            catch ( Exception ex )
            {
                _logger.LogError(ex, $"Помилка під час обробки події зависання для вікна {windowKey}");
            }
        }
    }

    /// <summary>
    /// Releases every per-window JS reference before the base disposal stops the loop.
    /// </summary>
    public override void Dispose()
    {
        foreach ( var objRef in _windowObjRefs.Values )
        {
            objRef.Dispose();
        }
        base.Dispose();
    }
}
