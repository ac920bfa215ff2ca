/*
 * Holds the service-menu session of the logged-in operator as BehaviorSubject streams, so each new
 * subscriber gets the current value at once and then every later change. Login, LoginWithCardAsync
 * and AuthenticateNewTerminal decide whether access is granted. On success the first two pass a
 * User to ApplyUser, which pushes its fields into the streams and may switch the selected tab. A
 * user id of 0 means nobody is logged in, and -1 marks the built-in fallback session. Clear
 * returns the streams to their logged-out values.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Users;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces.CashValidator.Enums;
using Interfaces.Authorizer;
using Interfaces.Certificates;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing.ServiceMenu;

public class ServiceMenuContext : IServiceMenuContext
{
    private readonly IMediator _mediator;
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly ICertificateAccessor _certificateAccessor;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    private readonly ILogger<ServiceMenuContext> _logger;
    private readonly IAuthorizer? _authorizer;
    /// <summary>
    /// Cancelled and then disposed in Dispose; derived classes reach its token through
    /// DisposeToken.
    /// </summary>
    private CancellationTokenSource _disposeTokenSource = new();

    protected CancellationToken DisposeToken => _disposeTokenSource.Token;

    /// <summary>
    /// 0 means logged out; IsAuthorized and IsAuthorizedValue both test against 0, so the fallback
    /// id -1 counts as authorized.
    /// </summary>
    private readonly BehaviorSubject<int> _userId = new BehaviorSubject<int>(0);
    private readonly BehaviorSubject<string> _userLogin = new BehaviorSubject<string>(string.Empty);
    private readonly BehaviorSubject<string> _userName = new BehaviorSubject<string>(string.Empty);
    private readonly BehaviorSubject<string> _userEmail = new BehaviorSubject<string>(string.Empty);
    private readonly BehaviorSubject<bool> _needToSendEncashmentCheckToEmail = new BehaviorSubject<bool>(false);
    private readonly BehaviorSubject<int?> _userRoleId = new BehaviorSubject<int?>(null);
    private readonly BehaviorSubject<bool> _isSystemUser = new BehaviorSubject<bool>(false);
    private readonly BehaviorSubject<int?> _userGroupProfileId = new BehaviorSubject<int?>(null);
    private readonly BehaviorSubject<bool?> _isOnlySurvey = new BehaviorSubject<bool?>(null);
    
    /// <summary>
    /// Starts as null, but Clear resets it to an empty string, so subscribers can see either value
    /// when no tab is chosen.
    /// </summary>
    private readonly BehaviorSubject<string> _selectTabItem = new BehaviorSubject<string>(null);

    public IObservable<bool> IsAuthorized => _userId.Select(x => x != 0);

    public bool NeedExitFormMenu { get; set; } = true;

    public bool IsAuthorizedValue => UserIdValue != 0;

    public IObservable<int> UserId => _userId;

    public int UserIdValue => _userId.Value;

    public IObservable<string> UserLogin => _userLogin;

    public IObservable<string> UserName => _userName;

    public IObservable<string> UserEmail => _userEmail;

    public IObservable<bool> NeedToSendEncashmentCheckToEmail => _needToSendEncashmentCheckToEmail;

    public IObservable<int?> UserRoleId => _userRoleId;

    public IObservable<bool> IsSystemUser => _isSystemUser;

    public IObservable<int?> UserGroupProfileId => _userGroupProfileId;

    public IObservable<bool?> IsOnlySurvey => _isOnlySurvey;

    public IObservable<string> SelectTabItem => _selectTabItem;

    public ServiceMenuContext(IMediator mediator, 
        IPaymentsReceiver paymentsReceiver, 
        ICertificateAccessor certificateAccessor,
        IKioskPropertyProvider kioskPropertyProvider, 
        ILogger<ServiceMenuContext> logger,
        IAuthorizer? authorizer)
    {
        _mediator = mediator;
        _paymentsReceiver = paymentsReceiver;
        _certificateAccessor = certificateAccessor;
        _kioskPropertyProvider = kioskPropertyProvider;
        _logger = logger;
        _authorizer = authorizer;
    }

    /// <summary>
    /// Pushes a reset value into each of the ten streams, and every push notifies that stream's
    /// subscribers.
    /// </summary>
    public void Clear()
    {
        _userId.OnNext(0);
        _userLogin.OnNext(string.Empty);
        _userName.OnNext(string.Empty);
        _userEmail.OnNext(string.Empty);
        _needToSendEncashmentCheckToEmail.OnNext(false);
        _userRoleId.OnNext(null);
        _isSystemUser.OnNext(false);
        _userGroupProfileId.OnNext(null);
        _isOnlySurvey.OnNext(null);
        _selectTabItem.OnNext(string.Empty);
    }

    /// <summary>
    /// Grants access without credentials only when the terminal has no users, no certificate and no
    /// service password. In that case it sets the id to -1 without applying a User, so the login,
    /// name and role streams keep their values. Any other combination, or a logged exception,
    /// returns false.
    /// </summary>
    public async Task<bool> AuthenticateNewTerminal(CancellationToken token = default)
    {
        try
        {
            var isAnyUsers = await _mediator.Send(new GetUsersCount(), token) > 0;
            var isCertificated = _certificateAccessor.Certificate != null;
            // The empty default means a missing property counts as not set.
            var isPasswordIsSet = !string.IsNullOrEmpty(await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.PasswordService, "", token));
            
            if (!isAnyUsers && !isCertificated && !isPasswordIsSet)
            {
                _logger.LogInformation("Авторизация сервисного меню пройдена. Сертификат и пользователи в терминале не заданы");
                _isSystemUser.OnNext(false);
                // -1 makes IsAuthorized emit true even though no stored user has this id.
                _userId.OnNext(-1);

                await _mediator.Send(new AddEventLog(EventSource.ServiceMenu, EventCode.OperationWasCanceled,
                    "Сертификат и пользователи в терминале не заданы"), token);

                return true;
            }
            else
            {
                _logger.LogInformation("Терминал сертифицирован. Необходима пользовательская авторизация");
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return false;
    }

    public async Task Login(string login, string password, CancellationToken token)
    {
        // Null inputs become empty strings, so the hashing and comparisons below never receive
        // null.
        password = password.ForceEmptyIfNull();
        login = login.ForceEmptyIfNull();

        async Task<bool> AuthenticateUser()
        {
            // Placeholder identity that is applied only when the terminal has no stored users;
            // otherwise it is replaced by the looked-up user.
            User? user = new User
            {
                Id = -1,
                Name = "admin",
                Login = "admin"
            };
            if (await _mediator.Send(new GetUsersCount(), token) != 0)
            {
                // Can be null for an unknown login; the check below then fails before it reads
                // Password.
                user = await _mediator.Send(new GetUser(login), token);

                // The stored password is compared with the uppercase hex MD5 of the entered one,
                // so stored values must be in that same 32-character form.
                if (await _authorizer!.LoginAsync(() => Task.FromResult(user is not null && user.Password == ComputeHash(password)), login, token) == false)
                    throw new Exception("Невірний логін або пароль!");

                await _mediator.Send(new AddEventLog(EventSource.ServiceMenu, EventCode.OperationWasCanceled,
                    $"Пользователь: {user.Login} ({user.Name})"), token);
            }
            else
            { 
                // The || short-circuits, so the eight-zero default is tried only when the
                // configured service password does not match.
                Func<Task<bool>> check = async () => await AuthenticateServiceDefault(password) || await AuthenticateDefault(password);
                // With no authorizer the check runs directly; with one, LoginAsync receives the
                // check and the login, and its result decides. Either way, failure throws.
                if (!(_authorizer is null ? await check() : await _authorizer.LoginAsync(check, login, token)))
                    throw new Exception("Невірний логін або пароль!");
            }

            ApplyUser(user);

            return true;
        }

        await AuthenticateUser();
    }

    public async Task LoginWithCardAsync(ServiceCardRecord card, string cardLabel, string eventDetails, bool requirePin, string? pin, CancellationToken token)
    {
        // Checked before any PIN or user lookup, so a locked login rejects the card at once.
        if (_authorizer!.IsLoginLocked())
            throw new Exception("Вхід заблоковано.");

        User? user = null;

        // Assigns the captured user so the code after LoginAsync can read it, and returns true
        // only after a non-null user has been assigned.
        async Task<bool> VerifyAndGetUser()
        {
            // The PIN is checked only when requirePin is set, and pin is then taken as non-null.
            if (requirePin && !ServiceCardLoginService.VerifyPin(card, pin!))
            {
                _logger.LogWarning("Невірний пінкод картки {Card}", cardLabel);
                return false;
            }

            user = await _mediator.Send(new GetUserById(card.UserId), token);
            if (user == null)
            {
                _logger.LogWarning("Для картки {Card} не знайдено сервісного інженера", cardLabel);
                return false;
            }

            return true;
        }

        var authenticated = await _authorizer.LoginAsync(VerifyAndGetUser, cardLabel, token);
        if (!authenticated)
            throw new Exception("Невірний пінкод!");

        await _mediator.Send(new AddEventLog(EventSource.ServiceMenu, EventCode.OperationWasCanceled,
            $"Пользователь: {user!.Login} ({user.Name}){eventDetails}"), token);

        ApplyUser(user);
    }

    /// <summary>
    /// Заповнює поля контексту залогіненим користувачем та оновлює вибрану вкладку UI.
    /// </summary>
    private void ApplyUser(User user)
    {
        _userId.OnNext(user.Id);
        _userLogin.OnNext(user.Login);
        _userName.OnNext(user.Name);
        _userEmail.OnNext(user.Mail);
        _needToSendEncashmentCheckToEmail.OnNext(user.NeedToSendEncashmentCheckToEmail);
        _userGroupProfileId.OnNext(user.UserGroupProfileId);
        _userRoleId.OnNext(user.UserRoleId);

        // Both tab checks can fire, and the certificate check runs last. With a stacked validator
        // and no certificate, the tab stream emits "encashment" and then ends on "certificate".
        if (_paymentsReceiver.Validator?.CurrentState == ValidatorState.Stacked)
        {
            SetTabItem("encashment");
        }

        if (_certificateAccessor.Certificate == null)
        {
            SetTabItem("certificate");
        }
    }

    private async Task<bool> AuthenticateServiceDefault(string password)
    {
        // A null property never equals the normalised, non-null password. This lookup and the
        // event log get no token, so they cannot be cancelled.
        switch (await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.UserPasswordService))
        {
            case var s when s == password:
                _logger.LogInformation("Авторизация сервисного меню пройдена. Пользователь не указан");
                await _mediator.Send(new AddEventLog(EventSource.ServiceMenu, EventCode.OperationWasCanceled,
                    "Пользователь не указан"));
                return true;
            default:
                return false;
        }
    }

    private async Task<bool> AuthenticateDefault(string password)
    {
        // The built-in default is accepted only while no service password is configured; once one
        // is set, this method always returns false.
        if (!string.IsNullOrEmpty(await _kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.UserPasswordService)))
        {
            _logger.LogInformation("Пароль неверен. Авторизация не пройдена");
            return false;
        }

        switch (password)
        {
            // Matches exactly eight '0' characters.
            case var s when s == new string('0', 8):
                _logger.LogInformation("Авторизация сервисного меню пройдена. Вход с паролем по умолчанию");
                await _mediator.Send(new AddEventLog(EventSource.ServiceMenu, EventCode.OperationWasCanceled,
                    "Вход с паролем по умолчанию"));
                return true;
            default:
                _logger.LogInformation("Пароль неверен. Авторизация не пройдена");
                return false;
        }
    }


    public async Task SetNeedToSendEncashmentCheckToEmail(bool value)
    {
        // The stream is updated first, and then the flag is stored against the current user id,
        // which is 0 when nobody is logged in.
        _needToSendEncashmentCheckToEmail.OnNext(value);

        await _mediator.Send(new UpdateUserNeedToSendEncashmentCheckToEmail(_userId.Value, value));
    }

    public void SetTabItem(string tabItem)
    {
        _selectTabItem.OnNext(tabItem);
    }

    /// <summary>
    /// Each byte becomes two uppercase hex digits, for example 0x0A gives "0A", so the 16-byte
    /// digest yields a 32-character string.
    /// </summary>
    private string ComputeHash(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        using var md5 = new MD5CryptoServiceProvider();
        var hashBytes = md5.ComputeHash(bytes);

        var hashBuilder = new StringBuilder();
        foreach (var p in hashBytes)
        {
            hashBuilder.AppendFormat("{0:X2}", p);
        }

        return hashBuilder.ToString();
    }

    public void Dispose()
    {
        // Cancel runs before Dispose, so anything waiting on DisposeToken is signalled before the
        // source is released.
        _disposeTokenSource?.Cancel();
        _disposeTokenSource?.Dispose();
    }
}
