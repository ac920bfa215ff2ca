using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System.Data.Common;

namespace Galdelin.Kiosk.Data.Repository.Interceptors
{
    public static class InterceptorExtensions
    {
        public static IServiceCollection AddDbInterceptors(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IInterceptor, SqlitePragmaInterceptor>();
            return serviceCollection;
        }
    }

    public class SqlitePragmaInterceptor : DbConnectionInterceptor
    {
        private readonly SettingsManager _settingsManager;

        public SqlitePragmaInterceptor(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        // Використовуємо ConnectionOpened для синхронних потоків або Async для сучасних
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
        {
            ExecutePragmas(connection);
            base.ConnectionOpened(connection, eventData);
        }

        public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            ExecutePragmas(connection);
            return base.ConnectionOpenedAsync(connection, eventData, cancellationToken);
        }

        private void ExecutePragmas(DbConnection connection)
        {
            using var command = connection.CreateCommand();
            // Виконуємо одразу всі команди. 
            // busy_timeout дозволяє SQLite чекати Х мс, якщо файл зайнятий.
            command.CommandText =
            $@"
                PRAGMA cache_size = {_settingsManager.Settings.DbCachePages};
                PRAGMA busy_timeout = 5000;
            ";
            command.ExecuteNonQuery();
        }
    }
}
