/*
 * State of the technician menu session. User identity, role and flags are exposed as observables
 * for the UI, while UserIdValue and IsAuthorizedValue give the same data synchronously. Login
 * takes a login and password. LoginWithCardAsync takes a service card record, a label, event
 * details and a nullable PIN together with a requirePin flag.
 */
using Interfaces.DB;

namespace Galdelin.Kiosk.Common.Interfaces.ServiceMenu;

public interface IServiceMenuContext : IDisposable
{
    IObservable<bool> IsSystemUser { get; }
    IObservable<bool> IsAuthorized { get; }
    IObservable<int> UserId { get; }
    IObservable<string> UserLogin { get; }
    IObservable<string> UserName { get; }
    IObservable<string> UserEmail { get; }
    IObservable<bool> NeedToSendEncashmentCheckToEmail { get; }
    IObservable<int?> UserRoleId { get; }
    IObservable<int?> UserGroupProfileId { get; }
    IObservable<bool?> IsOnlySurvey { get; }
    IObservable<string> SelectTabItem { get; }
    int UserIdValue { get; }
    bool IsAuthorizedValue { get; }

    bool NeedExitFormMenu { get; set; }

    Task<bool> AuthenticateNewTerminal(CancellationToken token = default);
    void Clear();
    Task Login(string login, string password, CancellationToken token);
    Task LoginWithCardAsync(ServiceCardRecord card, string cardLabel, string eventDetails, bool requirePin, string? pin, CancellationToken token);
    Task SetNeedToSendEncashmentCheckToEmail(bool value);
    void SetTabItem(string tabItem);
}
