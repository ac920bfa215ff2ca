/*
 * Builds one string of CSS classes for the page body from five sources: the current skin's
 * classes, a single background class, classes driven by UI settings, classes that callers add or
 * remove, and a fixed operating-system class. Every change, whether from a public method or from a
 * skin or settings event, goes through OnChanged. OnChanged recomputes the string and raises
 * OnChangeAsync only when the result differs, so listeners are not woken by changes that alter
 * nothing. The constructor subscribes to the skin and settings events, and a callback on the token
 * that DisposeAsync cancels removes those subscriptions.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Utilities;
using SettingsConfig;
using SettingsConfig.Sections;
using System.ComponentModel;
using System.Text;
using IUIManager = Interfaces.UI.IUIManager;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;
public class PageThemeService : IPageThemeService, IAsyncDisposable
{
    
    #region Fields
    
    private readonly ILogger<PageThemeService> _logger;
    private readonly SkinManager _skinManager;
    private readonly SettingsManager _settingsManager;
    
    /// <summary>
    /// Only changes to these UI setting names can alter what GetSettingClasses returns, so other
    /// property changes are ignored. Ordinal comparison matches the nameof strings exactly.
    /// </summary>
    private static readonly HashSet<string> UpdateOnUiPropsChanged = new(StringComparer.Ordinal)
    {
        nameof(UISettings.ShowMousePointer)
    };
    
    /// <summary>
    /// Computed once per process, since the operating system does not change at run time. The first
    /// check that matches wins, and any other platform gets "os-generic".
    /// </summary>
    private static readonly string _cachedBrowserClass = OperatingSystem.IsLinux()
                                                             ? "os-linux-webkitgtk"
                                                             : OperatingSystem.IsMacOS()
                                                                 ? "os-mac"
                                                                 : OperatingSystem.IsWindows()
                                                                     ? "os-windows-chrome"
                                                                     : "os-generic";
    
    #endregion

    #region Props

    #region Implementetion fo IPageThemeService
    
    public event Func<Task>? OnChangeAsync;
    
    #endregion
    
    /// <summary>
    /// Holds the last computed class string; OnChanged compares against it to decide whether to
    /// notify.
    /// </summary>
    public string BodyCssClass { get; private set; } = string.Empty;
    protected string SkinCssClasses => _skinManager.SkinCssClasses ?? string.Empty;
    protected Settings Settings => _settingsManager.Settings;
    protected UISettings UISettings => Settings.UISettings;
    
    protected CancellationToken Token { get; private set; }
    
    public string BrowserClass => _cachedBrowserClass;
    
    #endregion

    #region BodyClasses

    /// <summary>
    /// A set, so adding a class that is already present does nothing and raises no change. These
    /// classes appear in the output in the set's enumeration order, not in call order.
    /// </summary>
    private readonly HashSet<string> _bodyClasses = new(StringComparer.Ordinal);
    private string _backgroundClass = string.Empty;
    
    #endregion
    
    protected CancellationTokenSource Cts = new();
    
    #region InctrunionInitialization
    
    public PageThemeService(ILogger<PageThemeService> logger, SkinManager skinManager, SettingsManager settingsManager)
    {
        // Assigned before SubscribeEvents, because that method registers the unsubscribe callback
        // on this token.
        Token        = Cts.Token;
        _logger       = logger;
        _skinManager  = skinManager;
        _settingsManager = settingsManager;
        
        SubscribeEvents();
        
        // Assigned directly rather than through OnChanged, so no listener is notified of the
        // initial value.
        BodyCssClass = CalculateClasses();
    }
    
    protected void SubscribeEvents()
    {
        _skinManager.SkinChanged += OnSkinChanged;
        UISettings.PropertyChanged += UISettingsChanged;

        // Runs when DisposeAsync cancels Cts and detaches both handlers, so the skin manager and
        // settings no longer call into this service.
        Token.Register(() =>
                       {
                           _skinManager.SkinChanged -= OnSkinChanged;
                           UISettings.PropertyChanged -= UISettingsChanged;
                       });
    }
    
    private void UISettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name is ignored here rather than treated as a change.
        if (e.PropertyName is not null && UpdateOnUiPropsChanged.Contains(e.PropertyName))
        {
            OnChanged();
        }
    }
    
    #endregion
    
    #region EventHandlers
    
    private Task OnSkinChanged(SkinChangedEventArgs arg)
    {
        return OnChanged();
    }
    
    #endregion

    #region Public methods

    public Task SetBodyCssClass(string cssClass)
    {
        return SetBodyCssClasses(cssClass);
    }

    public async Task SetBodyCssClasses(params string[] cssClasses)
    {
        bool anyAdded = false;

        foreach (var cssClass in cssClasses)
        {
            // Add returns false for a duplicate, so the method notifies only if at least one class
            // is new. For example, adding "a" and "b" when "a" is already present still notifies,
            // because "b" is new.
            if (_bodyClasses.Add(cssClass))
                anyAdded = true;
        }

        if (anyAdded)
            await OnChanged();
    }

    public async Task SetBackgroundClass(string cssClass)
    {
        // An unchanged value returns early without recomputing, so ClearBackgroundClass does
        // nothing when no background is set.
        if (_backgroundClass == cssClass) return;

        _backgroundClass = cssClass;
        await OnChanged();
    }

    public Task ClearBackgroundClass()
    {
        return SetBackgroundClass(string.Empty);
    }

    public Task RemoveBodyCssClass(string cssClass)
    {
        return RemoveBodyCssClasses(cssClass);
    }

    public async Task RemoveBodyCssClasses(params string[] cssClasses)
    {
        bool anyRemoved = false;

        foreach (var cssClass in cssClasses)
        {
            if (_bodyClasses.Remove(cssClass))
                anyRemoved = true;
        }

        if (anyRemoved)
            await OnChanged();
    }

    public async Task ClearBodyCssClasses()
    {
        // When there is nothing to clear, no recompute or notification happens.
        if (_bodyClasses.Count == 0 && string.IsNullOrEmpty(_backgroundClass))
            return;

        _bodyClasses.Clear();
        _backgroundClass = string.Empty;
        await OnChanged();
    }



    #endregion

    #region Protected Methods

    #region Disposing

    public async ValueTask DisposeAsync()
    {
        try
        {
            // CancelAsync runs the registered callbacks, including the unsubscribe. Any exception
            // is swallowed so that disposal still drops the listeners and disposes the source.
            await Cts.CancelAsync();
        }
        catch
        {
        }
        OnChangeAsync = null;
        Cts.Dispose();
    }

    #endregion
    
    protected string CalculateClasses()
    {
        // The argument order fixes the order of the class groups in the result. An unset
        // background, no setting classes or an empty set each contribute an empty string.
        return CssHelper.Combine( SkinCssClasses,
                                 _backgroundClass,
                                 GetSettingClasses(),
                                 string.Join(" ", _bodyClasses),
                                 BrowserClass
                                 );
    }

    protected async Task OnChanged()
    {
        var newClasses = CalculateClasses();
        // Ordinal string comparison. If a skin change still yields the same combined string, no
        // event is raised.
        if (BodyCssClass != newClasses)
        {
            BodyCssClass = newClasses;
            if (OnChangeAsync is not null)
                await OnChangeAsync();
        }
    }

    protected string GetSettingClasses()
    {
        var result = new StringBuilder();

        if (!UISettings.ShowMousePointer)
        {
            result.Append("no-cursor ");
        }

        // Each appended class ends with a space, and ToString(0, Length - 1) drops the final one,
        // so "no-cursor " becomes "no-cursor". When nothing was appended, the result is empty.
        return result.Length > 0 ? result.ToString(0, result.Length - 1) : string.Empty;
    }

    #endregion
}
