/*
 * While UI settings enable it, a background loop ticks at the configured interval and, only when
 * the UI manager reports the start or default page, advances through five CSS transforms: left,
 * up, right, down, then none. Each step sets CurrentShift and WrapperStyle, then awaits the
 * OnShiftChanged subscribers one after another. A change to the enable flag, size or interval, or
 * a replacement of the whole Settings object, restarts the loop. Dispose stops the loop and
 * cancels the main token, which removes the settings subscriptions.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.CommonExtentions.Events;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.Sections;
using System.ComponentModel;
using IUIManager = Interfaces.UI.IUIManager;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;

public class ShiftScreenService : IShiftScreenService, IDisposable
{
    private readonly SettingsManager _settingsManager;
    private readonly IUIManager _uiManager;
    private readonly ILogger<ShiftScreenService> _logger;
    /// <summary>
    /// Token for one run of the loop; Start creates a new one each time, and Stop cancels, disposes
    /// and drops it.
    /// </summary>
    private CancellationTokenSource? _ctsTimer;
    /// <summary>
    /// Lives as long as the service; cancelling it is what detaches the settings handlers.
    /// </summary>
    private CancellationTokenSource _ctsMain;
    /// <summary>
    /// Non-null while a loop is running, and Start returns early in that case.
    /// </summary>
    private Task? _worker;
    /// <summary>
    /// Position in the five-step cycle, from 0 to 4. Neither Stop nor Start resets it, so after a
    /// restart the cycle continues where it left off.
    /// </summary>
    private int _currentIndex = 0;
    private UISettings? _subscribedUISettings;
    
    public event Func<string, Task>? OnShiftChanged;
    
    private const string _defaultShift = "";
    private const int PagePadding = 40;
    public string CurrentShift { get; private set; } = _defaultShift;
    public string? WrapperStyle { get; private set; }
    protected Settings Settings => _settingsManager.Settings;
    protected UISettings UISettings => Settings.UISettings;

    public ShiftScreenService(ILogger<ShiftScreenService> logger, 
    SettingsManager settingsManager,
    IUIManager uiManager
    )
    {
        _logger = logger;
        _settingsManager = settingsManager;
        _uiManager = uiManager;
        _ctsMain = new();
        
        SubscribeEvents();
    }

    private void SubscribeEvents()
    {
        // The manager's event reports replacement of the whole Settings object, and the UISettings
        // event reports changes to individual fields.
        _settingsManager.PropertyChanged += UISettingsChanged;
        _subscribedUISettings = UISettings;
        _subscribedUISettings.PropertyChanged += UISettingsChanged;
        _ctsMain.Token.Register(() =>
                                {
                                    _settingsManager.PropertyChanged -= UISettingsChanged;
                                    if (_subscribedUISettings != null)
                                    {
                                        _subscribedUISettings.PropertyChanged -= UISettingsChanged;
                                    }
                                });
    }

    #region PropertyChanges

    private void UISettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(_settingsManager.Settings) && !ReferenceEquals(_subscribedUISettings, UISettings))
        {
            if (_subscribedUISettings != null)
            {
                _subscribedUISettings.PropertyChanged -= UISettingsChanged;
            }
            _subscribedUISettings = UISettings;
            _subscribedUISettings.PropertyChanged += UISettingsChanged;
        }
        if (e.PropertyName is nameof(_settingsManager.Settings) or 
            nameof(UISettings.EnableShiftScreenContent) or 
            nameof(UISettings.ShiftScreenContentSize) or 
            nameof(UISettings.ShiftScreenContentInterval))
        {
            // Restarts rather than adjusting the running loop, because the interval is read only
            // when the loop creates its PeriodicTimer.
            RestartTimer();
        }
    }

    #endregion

    private void RestartTimer()
    {
        Stop();
        if (UISettings.EnableShiftScreenContent)
        {
            Start();
        }
    }

    public void Start()
    {
        try
        {
            if (!UISettings.EnableShiftScreenContent || _worker is not null)
            {
                return;
            }
            
            CurrentShift = _defaultShift;
            _ctsTimer = new();
            var token = _ctsTimer.Token;
            _worker = Task.Run(async () =>
                               {
                                   // The interval is read once per run, in seconds. For example, a
                                   // value of 30 gives a tick every 30 s, and the first shift
                                   // comes one full interval after Start.
                                   using var timer = new PeriodicTimer(TimeSpan.FromSeconds(UISettings.ShiftScreenContentInterval));
                                   try
                                   {
                                       // Cancelling the run's token ends the wait with
                                       // OperationCanceledException, which is caught below so the
                                       // loop exits quietly.
                                       while (await timer.WaitForNextTickAsync(token))
                                       {
                                           await Shift();
                                       }
                                   }
                                   catch (OperationCanceledException)
                                   {
                                   }
                               }, token);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    public void Stop()
    {
        try
        {
            // Resets the offset at once, but subscribers are not notified here.
            CurrentShift = _defaultShift;
            if (_ctsTimer != null)
            {
                _ctsTimer?.Cancel();
                _ctsTimer?.Dispose();
                _ctsTimer = null;
            }

            // Cleared without waiting for the loop to finish, so a following Start can create a
            // new loop immediately.
            _worker = null;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    private async Task Shift()
    {
        // On any other page nothing changes and the index does not advance.
        if (!_uiManager.IsStartOrDefaultPage)
        {
            return;
        }
        
        var size = UISettings.ShiftScreenContentSize;
        
        // For example, with a size of 20, index 2 shifts content 20px to the right and the next
        // step uses index 3. Index 4 puts the content back in place.
        CurrentShift = _currentIndex switch
        {
            0 => $"transform: translateX(-{size}px);",
            1 => $"transform: translateY(-{size}px);",
            2 => $"transform: translateX({size}px);",
            3 => $"transform: translateY({size}px);",
            4 => "transform: none;",
            _ => "transform: none;"
        };

        // For indexes 0 to 3 the wrapper fills the viewport with overflow hidden, so content
        // pushed past the edge is clipped. At index 4 the style is cleared.
        WrapperStyle = _currentIndex < 4
                           ? $"overflow: hidden; width: 100%; height: 100vh; position: relative;"
                          : string.Empty;
        
        // After index 4, the cycle wraps back to 0.
        _currentIndex = (_currentIndex + 1) % 5;
        
        if (OnShiftChanged is not null)
        {
            await OnShiftChanged.InvokeAsyncSerially(CurrentShift);
        }
    }

    public void Dispose()
    {
        Stop();
        _ctsMain.Cancel();
        _ctsMain.Dispose();
    }
}
