using Galdelin.Kiosk.Common.DI;
using Galdelin.Kiosk.Common.Interfaces.DI;
using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Others;
using Interfaces.DB;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The service menu's parts as the start registers them (AddCertificatesCommon, AddAuthorizeLocker, AddKioskProviders,
/// the mapper and the MediatR handlers), over the repositories the database part's AddDatabase
/// registers for them, on a migrated kiosk.db of the test's own without a key (the started kiosk's
/// tests go through AddDatabase itself).
/// </summary>
public static class ServicesDatabase
{
    /// <summary>The database's key service, which kiosk.db's context takes and never calls here.</summary>
    internal sealed class UnusedCryptoService : IDbCryptoService
    {
        public void ResetDbPassword() => throw new NotSupportedException();
        public void ResetDbPassword(DatabaseFacade db) => throw new NotSupportedException();
        public void SetDbPassword(string password, string connectionString) => throw new NotSupportedException();
    }

    public static async Task<ServiceProvider> BuildAsync(Action<IServiceCollection> more = null)
    {
        SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
        string dbPath = Path.Combine(TestPaths.NewRoot(), "kiosk.db");
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddOptions<DatabaseOptions>().Configure(o => o.DbPath = dbPath);
        services.AddSingleton<IDbCryptoService, UnusedCryptoService>();
        services.AddSingleton<IKioskDbContextFactory, KioskDbContextFactory>();
        services.AddDbContextFactory<KioskDbContext>((_, _) => { }, ServiceLifetime.Singleton);
        services.AddSingleton<IServiceResolver, ServiceResolver>();
        services.AddScoped<EventLogsRepository>();
        services.AddSingleton<IDBAuthorizeManager, AuthorizeRepository>();
        services.AddSingleton<IDBServiceCardManager, ServiceCardsRepository>();
        services.AddScoped<KioskPropertiesRepository>();

        Galdelin.Kiosk.Modules.StartTasks.Bootstrap.AddMappers(services);
        services.AddCertificatesCommon();
        services.AddAuthorizeLocker();
        services.AddKioskProviders();
        services.AddMediatR(typeof(Galdelin.Kiosk.App.Program).Assembly);
        more?.Invoke(services);

        ServiceProvider provider = services.BuildServiceProvider();
        await using var context = await provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContextAsync();
        await context.MigrateAsync();
        return provider;
    }
}
