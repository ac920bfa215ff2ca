/*
 * Supplies kiosk database contexts that the callers then own and dispose.
 */
namespace Galdelin.Kiosk.Data.Repository.Context.Factory;

public interface IKioskDbContextFactory
{
    KioskDbContext CreateDbContext();

    Task<KioskDbContext> CreateDbContextAsync(CancellationToken token = default);
}
