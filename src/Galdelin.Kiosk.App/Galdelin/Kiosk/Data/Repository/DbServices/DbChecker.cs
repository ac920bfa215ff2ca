/*
 * At service registration, builds a provider from the collection and waits for the migration lock.
 * It then checks database integrity, resets the password when that check returns true, configures
 * the database and logs that it started. It returns the same collection so registration calls can
 * be chained.
 */
using Microsoft.Extensions.DependencyInjection;

using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Data.Repository.DbServices
{
    public static class DbChecker
    {
        public static IServiceCollection TestDb(this IServiceCollection serviceCollection)
        {
            using var provider = serviceCollection.BuildServiceProvider();
            using var scope = provider
                .CreateScope();

            var dbService = scope.ServiceProvider
                    .GetRequiredService<IDbService>();

            var dbCryptoService = scope.ServiceProvider
                    .GetRequiredService<IDbCryptoService>();


            dbService.WaitAndReleaseMigrationLock();

            if (dbService.IntegrityCheckAndRecreateIfDamaged())
                dbCryptoService.ResetDbPassword();

            dbService.ConfigureDb();
            dbService.AddToEventLog(EventSource.Db, EventCode.DbStarted);

            return serviceCollection;
        }

    }
}
