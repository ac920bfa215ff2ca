/*
 * Each test builds a service provider over a kiosk.db, resolves the IAuthorizer and feeds it
 * credential checks that return true or false. The tests cover the lock at the third failure and
 * its event, message and end time. They check that the credential check is not called while the
 * menu is locked. They also cover the lock reached through ServiceMenuContext with an empty login,
 * the count reset after a success, and a longer second lock when an earlier lock event is already
 * in the log.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Others;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.ServiceMenu;
using Galdelin.Kiosk.Tests.Database;
using Interfaces.Authorizer;
using Interfaces.Certificates;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The service menu's login guard (IAuthorizer) as the service menu context calls it: wrong logins,
/// the lock after the third, its time, and the count starting again after a right login. The locks
/// and attempts are kept in the event log of a kiosk.db.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class AuthorizerTests
{
    [Fact]
    public async Task Third_wrong_login_locks_the_service_menu_and_a_right_one_is_refused_while_locked()
    {
        await using var provider = await ServicesDatabase.BuildAsync();
        var authorizer = provider.GetRequiredService<IAuthorizer>();
        int lockStarted = 0;
        // Counts LockStarted events, which must be raised exactly once, at the third failure.
        authorizer.LockStarted += (_, _) => lockStarted++;

        // A check that returns false stands for wrong credentials, and "engineer" is the login
        // name the attempt is recorded under.
        Assert.False(await authorizer.LoginAsync(() => Task.FromResult(false), "engineer"));
        Assert.False(await authorizer.LoginAsync(() => Task.FromResult(false), "engineer"));
        Assert.Equal(2, authorizer.GetFailedAttempts());
        Assert.False(authorizer.IsLoginLocked());
        // While the menu is unlocked, LockedMessage is the empty string.
        Assert.Equal(string.Empty, authorizer.LockedMessage);

        Assert.False(await authorizer.LoginAsync(() => Task.FromResult(false), "engineer"));
        Assert.True(authorizer.IsLoginLocked());
        Assert.False(authorizer.IsUnlocked);
        Assert.Equal(1, lockStarted);
        // A first lock ends between 50 seconds and one minute from now, so it lasts about a
        // minute.
        Assert.InRange(authorizer.BlockedTo, DateTime.Now.AddSeconds(50), DateTime.Now.AddMinutes(1));
        // The message must show the lock's end time in HH:mm:ss form.
        Assert.Contains(authorizer.BlockedTo.ToString("HH:mm:ss"), authorizer.LockedMessage);

        bool asked = false;
        // asked is set only if the check runs, so staying false proves a locked authorizer refuses
        // without calling it.
        Assert.False(await authorizer.LoginAsync(() => Task.FromResult(asked = true), "engineer"));
        Assert.False(asked);
    }

    [Fact]
    public async Task Third_wrong_password_on_a_kiosk_without_engineers_locks_the_service_menu()
    {
        // UsersRepository is registered for the context, but no users are added, so the kiosk has
        // no engineers.
        await using var provider = await ServicesDatabase.BuildAsync(services => services.AddScoped<UsersRepository>());
        var authorizer = provider.GetRequiredService<IAuthorizer>();
        // The context gets the same authorizer instance, so failures counted through the context
        // show up in IsLoginLocked.
        var context = new ServiceMenuContext(provider.GetRequiredService<IMediator>(), null,
            provider.GetRequiredService<ICertificateAccessor>(), provider.GetRequiredService<IKioskPropertyProvider>(),
            provider.GetRequiredService<ILogger<ServiceMenuContext>>(), authorizer);

        for (int i = 0; i < 3; i++)
        {
            // An empty login with password "1234" makes Login throw. xUnit's
            // ThrowsAsync<Exception> accepts only that exact exception type.
            await Assert.ThrowsAsync<Exception>(() => context.Login("", "1234", default));
        }

        Assert.True(authorizer.IsLoginLocked());
    }

    [Fact]
    public async Task Right_login_after_wrong_ones_starts_the_count_again()
    {
        await using var provider = await ServicesDatabase.BuildAsync();
        var authorizer = provider.GetRequiredService<IAuthorizer>();

        // This is the synchronous Login overload, which takes a Func<bool> check.
        Assert.False(authorizer.Login(() => false, "engineer"));
        Assert.False(authorizer.Login(() => false, "engineer"));
        Assert.True(authorizer.Login(() => true, "engineer"));
        // The success resets the failure count from 2 to 0.
        Assert.Equal(0, authorizer.GetFailedAttempts());

        Assert.False(authorizer.Login(() => false, "engineer"));
        Assert.False(authorizer.Login(() => false, "engineer"));
        // Two more failures do not lock. Without the reset, the count would be 4 and the menu
        // would be locked.
        Assert.False(authorizer.IsLoginLocked());
    }

    [Fact]
    public async Task Lock_after_an_earlier_one_in_the_window_lasts_longer()
    {
        await using var provider = await ServicesDatabase.BuildAsync();
        var authorizer = provider.GetRequiredService<IAuthorizer>();
        using (var scope = provider.CreateScope())
        {
            // Seeds a TerminalLockerCreated event ten minutes old, so a lock is already in the
            // log's window.
            await scope.ServiceProvider.GetRequiredService<EventLogsRepository>().AddAsync(
                EventSource.GUI, EventCode.TerminalLockerCreated, "1", default, DateTime.Now.AddMinutes(-10));
        }
        // The seeded event alone does not lock the menu, because no failed attempts follow it.
        Assert.False(authorizer.IsLoginLocked());

        for (int i = 0; i < 3; i++)
        {
            // The login name can be a card label instead of a user login.
            await authorizer.LoginAsync(() => Task.FromResult(false), "Card: 1a2b3c4d");
        }

        // The new lock is numbered 2, after the seeded one.
        Assert.Equal(2, provider.GetRequiredService<IDBAuthorizeManager>().GetLastLocker().LockNumber);
        // A second lock within the window lasts five minutes instead of one, so BlockedTo falls
        // between 4.9 and 5 minutes from now.
        Assert.InRange(authorizer.BlockedTo, DateTime.Now.AddMinutes(4.9), DateTime.Now.AddMinutes(5));
    }
}
