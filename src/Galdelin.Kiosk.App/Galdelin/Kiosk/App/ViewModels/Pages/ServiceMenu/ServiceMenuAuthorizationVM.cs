/*
 * Takes an operator login and password through two text inputs that share one on-screen keyboard,
 * then hands both to the service menu context to sign in. The keyboard starts on the login input
 * when the page is created, and it moves to whichever input is tapped. A failed login does not
 * propagate; its exception message is pushed into LoginError for display. Back clears the service
 * menu context and loads the default page.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using DotNetify;
using Interfaces.UI;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

/// <summary>
/// Service menu authorization view model.
/// </summary>
[Timeoutable(300)]
public class ServiceMenuAuthorizationVM : ReactiveVM
{
    readonly IServiceMenuContext _serviceMenuContext;
    readonly IKeyboardContext _keyboardContext;
    readonly IRouterContext _router;
    readonly IUIManager _uiManager;

    /// <summary>
    /// Gets <see cref="IUserInput"/> which represents user login.
    /// </summary>
    public IUserInput UserLogin { get; }

    /// <summary>
    /// Gets <see cref="IUserInput"/> which represents user password.
    /// </summary>
    public IUserInput UserPassword { get; }

    /// <summary>
    /// Gets element which contains a login error.
    /// </summary>
    public ReactiveProperty<string> LoginError { get; } = new(string.Empty);

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceMenuAuthorizationVM"/> class.
    /// </summary>
    /// <param name="serviceMenuContext"><see cref="IServiceMenuContext"/>.</param>
    /// <param name="inputFactory">Input factory.</param>
    /// <param name="keyboardContext"><see cref="IKeyboardContext"/>.</param>
    /// <param name="router"><see cref="IRouterContext"/>.</param>
    /// <param name="uiManager"><see cref="IUIManager"/>.</param>
    public ServiceMenuAuthorizationVM(IServiceMenuContext serviceMenuContext, IInputFactory inputFactory, IKeyboardContext keyboardContext, IRouterContext router, IUIManager uiManager)
    {
        _serviceMenuContext = serviceMenuContext;
        _keyboardContext = keyboardContext;
        _router = router;
        _uiManager = uiManager;
        
        // Login and password are built with identical arguments, and every pattern is ".*", so the
        // two inputs differ only in which property exposes them.
        UserLogin = inputFactory.Regex(".*", ".*", ".*", string.Empty, 30);
        UserPassword = inputFactory.Regex(".*", ".*", ".*", string.Empty, 30);
    }
    /// <inheritdoc/>
    public override Task OnCreatedAsync()
    {
        // Attaching here sends typing to the login field as soon as the page opens, before any
        // input is tapped.
        _keyboardContext.Attach(UserLogin);

        return base.OnCreatedAsync();
    }

    /// <summary>
    /// Action on clicking next button.
    /// </summary>
    public async Task OnNextClick()
    {
        try
        {
            // The call passes ModelDisposedToken, so it can be cancelled when the model is
            // disposed. On success this method does nothing further itself.
            await _serviceMenuContext.Login(UserLogin.Content, UserPassword.Content, ModelDisposedToken);
        }
        catch (Exception error)
        {
            // Every exception lands here, including a cancellation, and only its Message reaches
            // the view.
            LoginError.OnNext(error.Message);
        }
    }

    /// <summary>
    /// Action on clicking back button.
    /// </summary>
    public void OnBackClick()
    {
        // The context is cleared before the default page loads, so the next visit starts without
        // the previous session's state.
        _serviceMenuContext.Clear();
        _uiManager.LoadDefaultPage();
    }

    /// <summary>
    /// Action on clicking user login input.
    /// </summary>
    public void OnLoginInputClick()
    {
        _keyboardContext.Attach(UserLogin);
    }

    /// <summary>
    /// Action on clicking user password input.
    /// </summary>
    public void OnPasswordInputClick()
    {
        _keyboardContext.Attach(UserPassword);
    }
}
