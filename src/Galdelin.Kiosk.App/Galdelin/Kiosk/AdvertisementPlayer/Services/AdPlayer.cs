/*
 * Keeps the advertisement window in step with the UI settings once the host has started.
 * RunTaskAsync initializes the player, which subscribes to settings changes and to the window
 * manager's switch back to the main window. Both subscriptions are removed when Dispose cancels
 * the token source. A change to the enabled flag shows or closes the window, and a change to wide
 * format, full screen or monitor choice repositions it on the current monitor index. Settings
 * changes that arrive before initialization are ignored.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Interfaces.UI;
using Interfaces;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.Sections;
using System.ComponentModel;

namespace Galdelin.Kiosk.AdvertisementPlayer.Services;

public class AdPlayer : IAsyncAfterHostStartTask, IAdvertisementPlayer, IDisposable
{
    /// <summary>
    /// Its token carries the unsubscribe callback, so cancelling it in Dispose is what detaches the
    /// player from both events.
    /// </summary>
    private CancellationTokenSource _cts = new();
    private bool _disposed = false;

    protected ILogger<AdPlayer> Logger;
    protected CancellationToken Token => _cts.Token;

    protected SettingsManager SettingsManager { get; init; }
    protected IWindowManager WindowManager { get; init; }

    public Settings Settings => SettingsManager.Settings;
    public UISettings UISettings => Settings.UISettings;
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Read from the window manager on every access, so each show or move uses the index current at
    /// that moment.
    /// </summary>
    public int MonitorIndex => WindowManager.AdvertisementMonitorIndex;

    public AdPlayer(ILogger<AdPlayer> logger,
        SettingsManager settingsManager,
        IWindowManager windowManager)
    {
        Logger = logger;
        SettingsManager = settingsManager;
        WindowManager = windowManager;
    }

    private void SubscribeSettings()
    {
        UISettings.PropertyChanged += UISettingsChanged;
        WindowManager.OnSwitchedToMainWindow += OnSwitchedToMainWindow;

        // Unsubscribing is tied to cancellation, so the same Cancel call that ends the player also
        // removes both handlers.
        Token.Register(() =>
        {
            UISettings.PropertyChanged -= UISettingsChanged;
            WindowManager.OnSwitchedToMainWindow -= OnSwitchedToMainWindow;
        });
    }

    /// <summary>
    /// Shows the ad window again after the main window takes over, but only while the player is
    /// enabled; it waits two seconds first and then uses the current monitor index.
    /// </summary>
    private async Task OnSwitchedToMainWindow()
    {
        if (UISettings.AdvertisementPlayerEnabled)
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
            WindowManager.ShowAdPlayerWindow(MonitorIndex);
        }
    }

    private void UISettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Events raised before InitializeAsync, or after StopTaskAsync clears the flag, do
        // nothing.
        if (!IsInitialized)
        {
            return;
        }

        // Only these four properties get a response; any other property change is ignored.
        switch (e.PropertyName)
        {
            case nameof(UISettings.AdvertisementPlayerEnabled):
                OnAdvertisementPlayerEnabledChanged();
                break;

            case nameof(UISettings.WideFormatMonitor):
                OnWideFormatMonitorChanged();
                break;

            case nameof(UISettings.FullScreenMode):
                OnFullScreenModeChanged();
                break;

            case nameof(UISettings.AdvertisementPlayerMonitor):
                OnAdvertisementPlayerMonitorChanged();
                break;
        }
    }

    private void OnAdvertisementPlayerEnabledChanged()
    {
        Logger.LogInformation($"AdvertisementPlayerEnabled changed: {UISettings.AdvertisementPlayerEnabled}");

        if (UISettings.AdvertisementPlayerEnabled)
        {
            WindowManager.ShowAdPlayerWindow(MonitorIndex);
        }
        else
        {
            WindowManager.CloseAdPlayerWindow(5000);
        }
    }

    /// <summary>
    /// All three layout settings trigger the same repositioning, passing the second-monitor
    /// position and the current monitor index.
    /// </summary>
    private void OnWideFormatMonitorChanged() => WindowManager.UpdateAdPlayerWindowPosition(UISettings.SecondMonitorPosition, MonitorIndex);

    private void OnAdvertisementPlayerMonitorChanged() => WindowManager.UpdateAdPlayerWindowPosition(UISettings.SecondMonitorPosition, MonitorIndex);

    private void OnFullScreenModeChanged() => WindowManager.UpdateAdPlayerWindowPosition(UISettings.SecondMonitorPosition, MonitorIndex);

    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        // A repeat call returns at once, so while the player is initialized the handlers are never
        // subscribed twice.
        if (IsInitialized)
        {
            return;
        }

        SubscribeSettings();
        IsInitialized = true;
    }

    public Task RunTaskAsync(CancellationToken token = default) => InitializeAsync(token);

    /// <summary>
    /// Cancels and disposes the token source, which removes the handlers, replaces it with a fresh
    /// one, and then clears the initialized flag.
    /// </summary>
    public async Task StopTaskAsync(CancellationToken token = default)
    {
        Dispose();
        _cts = new();
        _disposed = false;
        IsInitialized = false;
    }

    public void Dispose()
    {
        // The flag makes repeat calls do nothing, so the source is cancelled and disposed at most
        // once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
