/*
 * Sends the screen to the default page when the payments receiver state changes, but only while
 * listening is switched on by StartListening. Errors are first passed to the UI manager's error
 * handling. If that returns false and listening is off, the default page is loaded anyway. The UI
 * manager is obtained through a LazyResolver over the service provider rather than injected
 * directly.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Utilities.Common.DI.Resolvers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.PR;
using IUIManager = Interfaces.UI.IUIManager;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;

public class PaymentsReceiverNavigationService : IPaymentsReceiverNavigationService, IAsyncDisposable
{
    /// <summary>
    /// Volatile, so a write from StartListening or StopListening is seen by event handlers running
    /// on other threads.
    /// </summary>
    private volatile bool _navigateIfStateChanged;
    private readonly IServiceProvider _serviceProvider;
    private readonly IPaymentsReceiverState _paymentsReceiverState;
    private readonly LazyResolver<IAppUIManager> _appUIManager;
    private readonly ILogger<PaymentsReceiverNavigationService> Logger;
    
    protected CancellationToken Token { get; private set; }
    protected IAppUIManager AppUIManager => _appUIManager.Value;

    private readonly CancellationTokenSource _cts = new();

    public PaymentsReceiverNavigationService(IServiceProvider serviceProvider, IPaymentsReceiverState paymentsReceiverState, ILogger<PaymentsReceiverNavigationService> logger)
    {
        Token = _cts.Token;
        
        _paymentsReceiverState = paymentsReceiverState;
        _paymentsReceiverState.StateChanged += OnStateChanged;
        _paymentsReceiverState.StateError += OnStateError;

        _serviceProvider = serviceProvider;
        _appUIManager = new LazyResolver<IAppUIManager>(_serviceProvider);
        Logger = logger;
    }

    private void OnStateChanged(object? sender, EventArgs e)
    {
        if (_navigateIfStateChanged)
        {
            LoadPageByState();
        }
    }

    private void OnStateError(object? sender, EventArgs e)
    {
        // Blocks on the UI manager's error handling before deciding whether to navigate.
        var handled = AppUIManager.PaymentsReceiverStateError().Result;
        // While listening, navigation is left to OnStateChanged, because PaymentsReceiverState
        // raises StateChanged right after StateError. Navigating here as well would load the page
        // twice.
        if (!handled && !_navigateIfStateChanged)
        {
            LoadPageByState();
        }
    }

    public void StartListening()
    {
        _navigateIfStateChanged = true;
    }

    public void StopListening()
    {
        _navigateIfStateChanged = false;
    }

    /// <summary>
    /// Does not inspect the state itself; the choice of page is left to LoadDefaultPage.
    /// </summary>
    public void LoadPageByState()
    {
        AppUIManager.LoadDefaultPage();
    }

    public void CheckPage()
    {
        LoadPageByState();
    }

    public ValueTask DisposeAsync()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        
        // unsubscribe
        _paymentsReceiverState.StateChanged -= OnStateChanged;
        _paymentsReceiverState.StateError -= OnStateError;

        return ValueTask.CompletedTask;
    }
}
