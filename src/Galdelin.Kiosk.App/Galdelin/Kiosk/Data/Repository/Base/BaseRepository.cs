/*
 * Base of the repositories: keeps the context factory, hands out a new context through DbContext,
 * and runs work on a caller's context when one is given or on a context of its own otherwise.
 */
using Galdelin.Kiosk.Data.Repository.Context.Factory;

namespace Galdelin.Kiosk.Data.Repository.Base;

public abstract class BaseRepository
{
    protected BaseRepository(IKioskDbContextFactory kioskDbContextFactory)
    {
        KioskDbContextFactory = kioskDbContextFactory;
    }

    protected IKioskDbContextFactory KioskDbContextFactory { get; }

    /// <summary>
    /// A new context on each read; the caller owns and disposes it.
    /// </summary>
    protected KioskDbContext DbContext => KioskDbContextFactory.CreateDbContext();

    protected void WithContext(Action<KioskDbContext> action, KioskDbContext? context = null)
    {
        if (context != null)
        {
            action(context);
            return;
        }

        using var ownContext = KioskDbContextFactory.CreateDbContext();
        action(ownContext);
    }

    protected async Task WithContextAsync(Func<KioskDbContext, Task> action, KioskDbContext? context = null, CancellationToken token = default)
    {
        if (context != null)
        {
            await action(context);
            return;
        }

        await using var ownContext = await KioskDbContextFactory.CreateDbContextAsync(token);
        await action(ownContext);
    }
}
