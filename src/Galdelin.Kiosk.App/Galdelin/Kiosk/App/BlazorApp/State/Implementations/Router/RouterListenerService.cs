/*
 * Follows route requests from the router context and turns them into navigation: pages under
 * /blazor are navigated inside the app, and any other URL forces a full browser load. Before
 * navigating, the current page is given OnUnloaded. Once a full load is triggered, the listener
 * unsubscribes, because the page it lives in is being replaced.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Context.Data.EventArgs.Router;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Router;

internal class RouterListenerService : IDisposable, IAsyncDisposable
{
    private string? _lastUrl;

    private string? _pageOvner;
    
    private readonly IJSRuntime JS;
    private readonly IRouterContext Router;
    private readonly NavigationManager Nav;
    private readonly ILogger<RouterListenerService> _logger;
    private readonly IAppUIManager _appUIManager;

    public RouterListenerService(IJSRuntime js, IRouterContext router, NavigationManager nav, ILogger<RouterListenerService> logger, IAppUIManager appUIManager)
    {
        _logger = logger;
        JS = js;
        Router = router;
        Nav = nav;
        _appUIManager = appUIManager;
        // Seeds the comparison URL, so the first request for the page already shown is ignored.
        _lastUrl = Router.CurrentPage;

        Router.Subscribe(OnRouteChanged);
    }

    private void OnRouteChanged(NextArgs args)
    {
        try
        {
            // Prefers the address NavigationManager actually shows, and keeps the old value when
            // the helper returns null.
            _lastUrl = NavigationManagerHelper.GetPageUrl(Nav) ?? _lastUrl;
            
            var url = args.Url;
            
            if (url != _lastUrl || args.ReloadPage)
            {
                _logger.LogInformation($"Завантаженя сторінки: {url}");
                
                PreloadActions();
                
                if (url.StartsWith("/blazor"))
                {
                    _lastUrl = url;
                    
                    // _lastUrl was just set to url, so the comparison always holds, and isReload
                    // is ForceLoad, or ReloadPage when ForceLoad is null.
                    var isReload = (args.ForceLoad ?? args.ReloadPage) && url == _lastUrl;

                    Nav.NavigateTo(url, isReload, args.ReplaceHistoryEntry);
                    
                    if (isReload)
                    {
                        Unsubscribe();
                    }
                    
                    return;
                }

                // Non-Blazor URLs always force a full load, whatever ForceLoad says.
                Nav.NavigateTo(url, true);
                Unsubscribe();
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
       Unsubscribe();
    }
    
    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }

    private void Unsubscribe()
    {
        Router.Unsubscribe(OnRouteChanged);
    }
    
    private void PreloadActions()
    {
        try
        {
            // With no known previous page there is nothing to unload.
            if (string.IsNullOrEmpty(_lastUrl))
            {
                return;
            }
            
            _appUIManager?.CurrentPage?.OnUnloaded();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private async Task SafeRedirectAsync(string url, TimeSpan timeout)
    {
        // The token cancels the JS call after the timeout, and every failure, including that
        // cancellation, is swallowed.
        using var cts = new CancellationTokenSource(timeout);
		
        try
        {
            await JS.InvokeVoidAsync("routerInterop.redirectTo", cts.Token, url);
        }
        catch (TaskCanceledException)
        {
            // Таймаут або відміна
        }
        catch (JSException)
        {
            // JS-помилка
        }
        catch (Exception)
        {
            // Будь-які інші помилки 
        }
    }
}
