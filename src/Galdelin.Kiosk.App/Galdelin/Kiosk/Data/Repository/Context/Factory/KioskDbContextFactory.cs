/*
 * Wraps the EF Core context factory behind IKioskDbContextFactory, so other code can get
 * KioskDbContext instances without depending on the EF interface.
 */
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.Factory;

public class KioskDbContextFactory : IKioskDbContextFactory
{
    private readonly IDbContextFactory<KioskDbContext> _dbContextFactory;

    public KioskDbContextFactory(IDbContextFactory<KioskDbContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Each call returns a new context. The caller owns it and must dispose it when done.
    /// </summary>
    public KioskDbContext CreateDbContext()
        => _dbContextFactory.CreateDbContext();

    /// <summary>
    /// The token is passed straight to the wrapped factory, so cancelling it cancels the creation
    /// of the context.
    /// </summary>
    public async Task<KioskDbContext> CreateDbContextAsync(CancellationToken token = default)
        => await _dbContextFactory.CreateDbContextAsync(token);
}
