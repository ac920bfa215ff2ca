/*
 * Chooses the kiosk's screen skin from the skins registered in the service provider, keeps the
 * choice in UI settings, and flips paired skins between their dark and light variants inside a
 * light-theme period. The constructor builds AvailableSkins and applies the saved skin through
 * SetSkinWithDefaults. ChangeSkin maps every request through GetSkinByTime, activates the skin and
 * re-arms a one-shot timer. When the timer fires after the next period boundary and the UI is
 * idle, it calls ChangeSkin again. Settings changes re-run the same path, and DisposeAsync cancels
 * the timer and the settings subscription.
 */
using Interfaces.Skins;
using Interfaces.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.Events;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Galdelin.Kiosk.Utilities.Common.ExtensionHelpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins;

public class SkinManager : ISkinManager, INotifyPropertyChanged, IAsyncDisposable
{
    /// <summary> Пара "базовий скін" - "скін світлої теми", що перемикаються разом. </summary>
    private static readonly List<KeyValuePair<string, string>> _lightThemes = new()
    {
        new("Default", "DefaultLight"),             // Default           <-> DefaultLight
        new("Velritro", "VelritroLight"),           // Velritro          <-> VelritroLight
        new("BrideVia", "BrideViaLight"),           // BrideVia          <-> BrideViaLight
        new("VostokBank", "VostokBankLight"),       // VostokBank        <-> VostokBankLight
        new("CashDeskQuavotra", "CashDeskQuavotraLight"),     // CashDeskQuavotra       <-> CashDeskQuavotraLight
    };

    /// <summary>
    /// Extra wait past the period boundary, so that when the timer fires the current time is
    /// already beyond the boundary that GetSkinByTime tests.
    /// </summary>
    private static readonly TimeSpan LightThemeSwitchDelay = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Longest single Task.Delay in RunLightThemeTimerAsync; the remaining wait is recomputed from
    /// the clock after each step, so a clock change is noticed within five minutes.
    /// </summary>
    private static readonly TimeSpan LightThemeTimerMaxStep = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Poll interval while waiting for the UI to return to its start or default page before
    /// switching.
    /// </summary>
    private static readonly TimeSpan LightThemeWaitForIdleStep = TimeSpan.FromSeconds(30);

    private readonly ILogger<SkinManager> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    private readonly SettingsManager _settingsManager;
    private readonly IEventLogService _eventLogService;
    private readonly SkinHelper _skinHelper;
    /// <summary>
    /// Period last read from SkinHelper by GetSkinByTime or SetLightThemeTimerAsync; also written
    /// into the skin-change event log, as 00:00-00:00 while null.
    /// </summary>
    private LightThemePeriod? _lightThemePeriod;
    /// <summary>
    /// Source of the currently armed timer, read and replaced only under _lightThemeTimerLock;
    /// RunLightThemeTimerAsync compares against it to tell whether it is still the current timer.
    /// </summary>
    private CancellationTokenSource? _lightThemeTimerCts;

    /// <summary>
    /// Fallback skin, used as the only entry when no skins are registered and as the second step of
    /// SetSkinWithDefaults.
    /// </summary>
    public readonly ISkin DefaultSkin;

    public event Func<SkinChangedEventArgs, Task>? SkinChanged;

    /// <summary>
    /// Cancelled by DisposeAsync; every timer source is linked to its token, and the settings
    /// subscription is removed on its cancellation.
    /// </summary>
    protected CancellationTokenSource Cts = new();

    protected CancellationToken Token { get; private set; }

    protected Settings Settings => _settingsManager.Settings;

    protected UISettings UISettings => Settings.UISettings;

    public string DefaultSkinName => DefaultSkin.Name;

    public string SkinCssClasses { get; private set; } = string.Empty;

    public ISkin? ActiveSkin { get; private set; } = null;

    public ConcurrentDictionary<string, ISkin> AvailableSkins { get; private set; } = new();

    protected bool EnableNewYearSkin => _kioskPropertyProvider.GetBool(KioskPropertyKeys.EnableNewYearSkin);
    protected bool DisableNewYearSkin => _kioskPropertyProvider.Get(KioskPropertyKeys.DisableNewYearSkin, false, val => val != "1");

    private readonly object _lightThemeTimerLock = new();

    public SkinManager(
        ILogger<SkinManager> logger,
        IServiceProvider serviceProvider,
        DefaultSkin defaultSkin,
        IKioskPropertyProvider kioskPropertyProvider,
        SettingsManager settingsManager,
        IEventLogService eventLogService,
        SkinHelper skinHelper)
    {
        // Token must be set before Initialize and SubscribeEvents, because applying the first skin
        // creates a timer source linked to it and the subscription registers its removal on it.
        Token = Cts.Token;
        _logger = logger;
        _serviceProvider = serviceProvider;
        DefaultSkin = defaultSkin;
        _kioskPropertyProvider = kioskPropertyProvider;
        _settingsManager = settingsManager;
        _eventLogService = eventLogService;
        _skinHelper = skinHelper;

        // Runs synchronously, so the constructor blocks until the saved skin has been applied.
        Initialize();
        SubscribeEvents();
    }

    /// <summary>
    /// Fallback chain: the requested skin, then the default (saved to settings), then a random
    /// installed skin; returns true as soon as an earlier step succeeds, otherwise the random
    /// step's result.
    /// </summary>
    public async Task<bool> SetSkinWithDefaults(string name)
    {
        bool result = await ChangeSkin(name);
        if (!result)
        {
            bool defaultResult = await ChangeToDefault();
            if (!defaultResult)
            {
                return await SetAny();
            }
        }

        return true;
    }

    /// <summary>
    /// The name is first mapped to the dark or light variant for the current time, so callers may
    /// pass either member of a pair. Returns early when that skin is already active, unless
    /// checkNewYear is set.
    /// </summary>
    public async Task<bool> ChangeSkin(string name, bool checkNewYear = false, CancellationToken token = default)
    {
        string skinByTime = await GetSkinByTime(name, token);
        name = skinByTime;

        if (ActiveSkin is not null && ActiveSkin.Name == name && !checkNewYear)
            return true;

        // The return value is whether the mapped name is installed; an unknown name changes
        // nothing and returns false, which SetSkinWithDefaults takes as the signal to fall back.
        bool isSkinExists = AvailableSkins.ContainsKey(name);
        if (isSkinExists)
        {
            bool enableNewYearSkin = EnableNewYearSkin;
            var checkHappyNewYear = DisableNewYearSkin && (await IsHappyNewYear() | enableNewYearSkin);
            var skinByNewYear = checkHappyNewYear ? $"NewYear{name}" : name;
            name = AvailableSkins.ContainsKey(skinByNewYear) ? skinByNewYear :
                AvailableSkins.ContainsKey(name) ? name :
                AvailableSkins.ContainsKey(DefaultSkinName) ? DefaultSkinName : AvailableSkins.First().Key;

            if (skinByTime != name)
            {
                name = await GetSkinByTime(name);
            }

            if (ActiveSkin is not null && ActiveSkin.Name == name)
                return true;
            if (AvailableSkins.ContainsKey(name))
                await SetActiveSkinAsync(AvailableSkins[name]);

            // Re-arms the light-theme timer for the skin just activated, cancelling any timer
            // already running.
            await SetLightThemeTimerAsync();
        }

        return isSkinExists;
    }

    private async Task<bool> ChangeToDefault()
    {
        UISettings.Skin = DefaultSkin.Name;
        _settingsManager.Save();
        return await ChangeSkin(DefaultSkin.Name);
    }

    private async Task<bool> SetAny()
    {
        if (AvailableSkins is null)
            return false;

        int count = AvailableSkins.Count;
        if (count == 0)
            return false;

        // ChangeSkin may still swap the randomly chosen skin for its dark or light partner by
        // time.
        Random random = new();
        int randomIndex = random.Next(0, count);
        UISettings.Skin = AvailableSkins.Keys.ElementAt(randomIndex);
        _settingsManager.Save();
        return await ChangeSkin(AvailableSkins.Keys.ElementAt(randomIndex));
    }

    public async Task<bool> ChangeAndSaveSkinAsync(string skinName)
    {
        // Refuses when the terminal's Skin property names an installed skin; otherwise activates
        // skinName as given, without the time mapping, and saves it.
        string skin = _kioskPropertyProvider.GetString(KioskPropertyKeys.Skin);
        bool isNewYear = !string.IsNullOrEmpty(skin) && AvailableSkins.ContainsKey(skin);
        bool result = AvailableSkins.ContainsKey(skinName) && !isNewYear;
        if (result)
        {
            await SetActiveSkinAsync(AvailableSkins[skinName]);
            UISettings.Skin = ActiveSkin.Name;
            _settingsManager.Save();
            await SetLightThemeTimerAsync();
        }

        return result;
    }

    protected async Task SetActiveSkinAsync(ISkin value)
    {
        // An equal skin is a no-op, so repeated calls raise no property change, no SkinChanged and
        // no log entry.
        if (value is not null && !value.Equals(ActiveSkin))
        {
            ActiveSkin = value;
            NotifyPropertyChanged(nameof(ActiveSkin));
            // CSS classes and SkinChanged handlers are updated before the log entry; the log write
            // is started without being awaited.
            await UpdateState();
            _ = _eventLogService.AddToEventLogAsync(
                EventSource.Skins,
                EventCode.SkinChanged,
                $"Поточний скін: {ActiveSkin?.Name}. " +
                $"Автоперемикання скіна: {(UISettings.DisableAutoSkinSwitching ? "OFF" : "ON")}. " +
                $"Період світлої теми: {_lightThemePeriod?.From.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}-" +
                $"{_lightThemePeriod?.To.ToStringHHmm() ?? TimeSpan.Zero.ToStringHHmm()}.");
        }
    }

    private async Task<string> GetSkinByTime(string? skinName = null, CancellationToken token = default)
    {
        skinName ??= ActiveSkin!.Name;

        // Якщо вимкнене автоперемикання скіна чи тільки один скін встановлено-базовий, то більше нічого не робимо
        if (UISettings.DisableAutoSkinSwitching || AvailableSkins.Count == 1)
            return skinName;

        // Read again on every call, so edited LightThemeFrom or LightThemeTo values take effect on
        // the next switch; a null period turns time switching off.
        _lightThemePeriod = await _skinHelper.GetLightThemePeriodAsync(token);
        if (_lightThemePeriod is null)
            return skinName;

        // Example: for Default or DefaultLight the pair is Default/DefaultLight, and the result is
        // DefaultLight while the period contains the current time, Default otherwise. A skin
        // outside the table yields a default pair with a null Key and is returned unchanged.
        var currentPair = _lightThemes
            .FirstOrDefault(x => x.Key == skinName || x.Value == skinName);
        if (string.IsNullOrEmpty(currentPair.Key))
            return skinName;

        DateTime now = DateTime.Now;
        var result = currentPair.Key;
        if (_lightThemePeriod.Contains(now))
            result = currentPair.Value;
        return result;
    }

    private async Task UpdateState()
    {
        // SkinCssClasses is refreshed before the SkinChanged handlers run, so they read the new
        // classes.
        SkinCssClasses = CssHelper.Combine(ActiveSkin!.CssClasses, "");
        await OnSkinChanged();
    }

    private void Initialize()
    {
        try
        {
            // A non-empty Skin property locks the kiosk to that skin's family, but only if the
            // named skin itself is registered; otherwise every registered skin stays available.
            string skin = _kioskPropertyProvider.GetString(KioskPropertyKeys.Skin);
            var availableSkins = (_serviceProvider.GetServices<ISkin>() ?? []).ToList();
            if (!string.IsNullOrEmpty(skin))
            {
                var lockedNames = GetLockedSkinNames(skin);
                var skinCollection = availableSkins
                    .Where(s => lockedNames.Contains(s.Name)).ToList();
                if (skinCollection.Any(s => s.Name == skin))
                    availableSkins = skinCollection;
            }
            // With no registered skins, the injected DefaultSkin becomes the only entry, so
            // AvailableSkins is not left empty.
            if (availableSkins.Any())
                AvailableSkins = new ConcurrentDictionary<string, ISkin>(availableSkins.Select(s => new KeyValuePair<string, ISkin>(s.Name, s)));
            else
                AvailableSkins.TryAdd(DefaultSkin.Name, DefaultSkin);

            // Copies the locked skin into UI settings, so the saved choice is replaced by the
            // locked one.
            if (!string.IsNullOrEmpty(skin) && AvailableSkins.ContainsKey(skin) && UISettings.Skin != skin)
            {
                UISettings.Skin = skin;
                _settingsManager.Save();
            }

            TaskHelper.WaitTask(SetSkinWithDefaults(UISettings.Skin));
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        TaskHelper.WaitTask(UpdateState());
    }

    private static HashSet<string> GetLockedSkinNames(string skin)
    {
        // Example: for Default the family is Default, NewYearDefault and DefaultLight.
        return new HashSet<string>
        {
            skin,
            $"NewYear{skin}",
            $"{skin}Light"
        };
    }

    /// <summary>
    /// True when today falls in the window set by the NewYearSkinBeginMark and NewYearSkinEndMark
    /// properties, read in MM.dd form, with December 1 and January 31 of the current year passed as
    /// defaults.
    /// </summary>
    private async Task<bool> IsHappyNewYear()
    {
        var now = DateTime.Today;
        var startMark = _kioskPropertyProvider.GetString(KioskPropertyKeys.NewYearSkinBeginMark);
        var endMark = _kioskPropertyProvider.GetString(KioskPropertyKeys.NewYearSkinEndMark);
        var startDate = startMark.GetDateOrDefault("MM.dd", new DateTime(now.Year, 12, 1));
        var endDate = endMark.GetDateOrDefault("MM.dd", new DateTime(now.Year, 1, 31));
        return IsDateBetween(now, startDate, endDate);
    }

    private bool IsDateBetween(DateTime dateToCheck, DateTime startDate, DateTime endDate)
    {
        CorrectDateRange(ref startDate, ref endDate, dateToCheck);
        return dateToCheck.Date >= startDate.Date && dateToCheck.Date <= endDate.Date;
    }

    /// <summary>
    /// Moves one end of a range that wraps past the new year by one year, so that its start
    /// precedes its end around today. Example with Dec 1 to Jan 31: on Dec 10 the first branch
    /// moves the end to Jan 31 of next year; on Jan 15 the second branch moves the start to Dec 1
    /// of last year; on Jun 5 the start also moves back, so the range ends last Jan 31 and Jun 5
    /// falls outside it.
    /// </summary>
    private void CorrectDateRange(ref DateTime startDate, ref DateTime endDate, DateTime? todayValue = null)
    {
        DateTime today = todayValue ?? DateTime.Now;

        // Перевіряємо чи стартова дата минула, то переносимо її до наступного року
        // Jan 30, 2025(today) < Nov 15, 2025(startDate)
        if (startDate.Month > endDate.Month && startDate.Month <= today.Month ||   // місяць кінцевої дати менше за стартову 
            (endDate.Month == startDate.Month && startDate.Month != today.Month && endDate.Day <= startDate.Day) || // місяці початку і кінця співпадають, але дні кінця менше за початок 
            (endDate.Month == startDate.Month && endDate.Day <= startDate.Day && startDate.Month == today.Month && startDate.Day <= today.Day)) // місяці початку і кінця співпадають, дні кінця - менше за початок, але всі все сьогодні
        {
            endDate = endDate.AddYears(1);
        }
        // Перевіряємо чи кінцева дата мине, то переносимо її до наступного року
        // Nov 15, 2024 <(startDate) Dec 15, 2024(today) > Jan 20, 2025 (endDate)
        else if ((startDate.Month > endDate.Month && startDate.Month > today.Month) || 
            (endDate.Month == startDate.Month && startDate.Month == today.Month && endDate.Day <= startDate.Day)) // місяці початку і кінця співпадають, дні кінця - менше за початок, але всі все сьогодні
        {
            startDate = startDate.AddYears(-1);
        }
    }

    public async Task SetLightThemeTimerAsync(CancellationToken token = default)
    {
        // Any earlier timer is cancelled first, so at most one timer is armed even when this
        // method returns early.
        StopLightThemeTimer();
        try
        {
            if (UISettings.DisableAutoSkinSwitching || ActiveSkin is null)
                return;

            _lightThemePeriod = await _skinHelper.GetLightThemePeriodAsync(token);
            if (_lightThemePeriod is null)
                return;
            // Only skins in the pair table, dark or light, get a timer; other skins never switch
            // by time.
            bool isLight = _lightThemes.Any(x => x.Key == ActiveSkin.Name || x.Value == ActiveSkin.Name);
            if (!isLight)
                return;

            // Example: if the next boundary is 08:00, the switch is due at 08:00:10.
            DateTime switchAt = _lightThemePeriod.GetNextBoundary(DateTime.Now) + LightThemeSwitchDelay;
            // Linked to Token, so DisposeAsync also stops the timer; it is published under the
            // lock before the loop starts, so StopLightThemeTimer can cancel it.
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(Token);
            CancellationTokenSource? previousCts;
            lock (_lightThemeTimerLock)
            {
                previousCts = _lightThemeTimerCts;
                _lightThemeTimerCts = cts;
            }
            previousCts?.Cancel();
            previousCts?.Dispose();

            _logger.LogInformation(
                "Таймер зміни скіна встановлено, час спрацювання: {SwitchAt:HH:mm:ss}. Залишилось часу до спрацювання: {Left:hh\\:mm\\:ss}.",
                switchAt,
                switchAt - DateTime.Now);

            // Runs in the background; StopLightThemeTimer later cancels and disposes cts.
            _ = RunLightThemeTimerAsync(switchAt, cts);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private async Task RunLightThemeTimerAsync(DateTime switchAt, CancellationTokenSource cts)
    {
        CancellationToken token = cts.Token;
        try
        {
            while (true)
            {
                // The wait is recomputed each pass and capped at LightThemeTimerMaxStep. Example:
                // 12 minutes left gives delays of 5, 5 and 2 minutes.
                TimeSpan wait = switchAt - DateTime.Now;
                if (wait <= TimeSpan.Zero)
                    break;

                await Task.Delay(wait < LightThemeTimerMaxStep ? wait : LightThemeTimerMaxStep, token);
            }

            // The switch waits until IsUiIdle reports the start or default page, checked every 30
            // seconds.
            while (!IsUiIdle())
                await Task.Delay(LightThemeWaitForIdleStep, token);

            token.ThrowIfCancellationRequested();

            var skin = ActiveSkin?.Name;
            _logger.LogInformation("Настав час змінити скін. Поточний скін: {Skin}.", skin);
            // Passing the active name lets GetSkinByTime pick the variant for the new time. Token
            // is used instead of the timer's token, because a switch re-arms the timer, which
            // cancels and disposes this source while ChangeSkin is still running.
            await ChangeSkin(skin!, token: Token);
            _logger.LogInformation("Скін після перемикання: {Skin}.", ActiveSkin?.Name);

            bool isCurrent;
            // If ChangeSkin switched the skin, it has already armed a new timer and replaced
            // _lightThemeTimerCts, so this one stops here; if nothing changed, the timer is
            // re-armed for the next boundary.
            lock (_lightThemeTimerLock)
                isCurrent = _lightThemeTimerCts == cts;
            if (isCurrent)
                await SetLightThemeTimerAsync(Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private bool IsUiIdle()
    {
        try
        {
            var uiManager = _serviceProvider.GetService<IUIManager>();
            // Without an IUIManager, or on an error, the UI counts as idle, so a pending switch is
            // not held back.
            return uiManager?.IsStartOrDefaultPage ?? true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return true;
        }
    }

    private void StopLightThemeTimer()
    {
        CancellationTokenSource? cts;
        // Taking and clearing the source in one locked step means only one caller cancels and
        // disposes a given source.
        lock (_lightThemeTimerLock)
        {
            cts = _lightThemeTimerCts;
            _lightThemeTimerCts = null;
        }

        if (cts is null)
            return;

        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        cts.Dispose();
    }

    protected async Task OnSkinChanged()
    {
        await SkinChanged.InvokeAsyncSerially(new SkinChangedEventArgs());
    }

    private void SubscribeEvents()
    {
        UISettings.PropertyChanged += UISettingsChanged;
        Token.Register(() =>
        {
            UISettings.PropertyChanged -= UISettingsChanged;
        });
    }

    private void UISettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            switch (e.PropertyName)
            {
                case nameof(Settings.UISettings.Skin):
                {
                    // Applies a Skin setting only when it differs from the active skin; the
                    // handler blocks until the fallback chain finishes.
                    if (!string.IsNullOrEmpty(UISettings.Skin) && UISettings.Skin != ActiveSkin!.Name)
                        TaskHelper.WaitTask(SetSkinWithDefaults(UISettings.Skin));
                    break;
                }
                case nameof(Settings.UISettings.DisableAutoSkinSwitching):
                case nameof(Settings.UISettings.LightThemeFrom):
                case nameof(Settings.UISettings.LightThemeTo):
                    // Started without being awaited; it re-maps the active skin for the new
                    // settings and re-arms the timer, logging its own errors.
                    ApplyLightThemeSettingsAsync();
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private async Task ApplyLightThemeSettingsAsync()
    {
        try
        {
            if (ActiveSkin is not null)
                await ChangeSkin(ActiveSkin.Name, token: Token);
            await SetLightThemeTimerAsync(Token);
            _logger.LogInformation("Автоперемикання скіна: {State}.", UISettings.DisableAutoSkinSwitching ? "OFF" : "ON");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    public ValueTask DisposeAsync()
    {
        // The timer is stopped before Cts is cancelled; cancelling Cts also removes the settings
        // subscription registered on Token.
        // The container disposes the one instance under both its names (SkinManager and
        // ISkinManager), so a second call finds Cts gone and does nothing more.
        StopLightThemeTimer();
        Cts?.Cancel();
        Cts?.Dispose();
        Cts = null;
        return ValueTask.CompletedTask;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void NotifyPropertyChanged(string nameValue)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameValue));
    }
}
