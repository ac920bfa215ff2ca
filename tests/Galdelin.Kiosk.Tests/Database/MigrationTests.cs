using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// The Init migration applied through the context as the database registration builds it (options
/// bound from configuration, the context factory), on a fresh encrypted kiosk.db.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class MigrationTests
{
    private sealed class UnusedCryptoService : IDbCryptoService
    {
        public void ResetDbPassword() => throw new NotSupportedException();
        public void ResetDbPassword(DatabaseFacade db) => throw new NotSupportedException();
        public void SetDbPassword(string password, string connectionString) => throw new NotSupportedException();
    }

    private static ServiceProvider BuildProvider(string dbPath)
    {
        SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddOptions<DatabaseOptions>().Configure(o => o.DbPath = dbPath);
        services.AddSingleton<IDbCryptoService, UnusedCryptoService>();
        services.AddSingleton<IKioskDbContextFactory, KioskDbContextFactory>();
        services.AddDbContextFactory<KioskDbContext>((_, _) => { }, ServiceLifetime.Singleton);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Fresh_database_gets_every_table_of_the_model_encrypted_in_sqlciphers_format()
    {
        string dbPath = Path.Combine(TestPaths.NewRoot(), "kiosk.db");
        new DatabaseOptions().SetPassword("kiosk-test-key");
        try
        {
            using var provider = BuildProvider(dbPath);
            var factory = provider.GetRequiredService<IKioskDbContextFactory>();
            await using (var context = await factory.CreateDbContextAsync())
            {
                await context.MigrateAsync();

                var tables = context.Model.GetEntityTypes().Select(e => e.GetTableName()).Distinct().ToList();
                Assert.Equal(49, tables.Count);
                var connection = context.Database.GetDbConnection();
                await connection.OpenAsync();
                foreach (var table in tables)
                {
                    await using var command = connection.CreateCommand();
                    command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
                    command.Parameters.Add(new SqliteParameter("$name", table));
                    Assert.True((long)(await command.ExecuteScalarAsync())! == 1, $"table {table} is missing");
                }

                Assert.Equal(new[] { "English", "Russian", "Ukrainian" },
                    await context.Languages.Select(l => l.Name).OrderBy(n => n).ToListAsync());
                Assert.Empty(await context.Database.GetPendingMigrationsAsync());
            }

            // Applying it again at the next start changes nothing.
            await using (var again = await factory.CreateDbContextAsync())
            {
                await again.MigrateAsync();
                Assert.Equal(3, await again.Languages.CountAsync());
            }

            SqliteConnection.ClearAllPools();
            Assert.Equal("1", ReadWith(dbPath, "cipher=sqlcipher&legacy=4", "kiosk-test-key"));
            Assert.Throws<SqliteException>(() => ReadWith(dbPath, "cipher=sqlcipher&legacy=4", "other-key"));
            Assert.Throws<SqliteException>(() => ReadWith(dbPath, "cipher=chacha20", "kiosk-test-key"));
        }
        finally
        {
            new DatabaseOptions().SetPassword(null);
            SqliteConnection.ClearAllPools();
        }
    }

    private static string ReadWith(string dbPath, string cipher, string password)
    {
        using var connection = new SqliteConnection($"Data Source=file:{dbPath}?{cipher};Password={password};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT count(*) FROM Languages WHERE Id = 1";
        return command.ExecuteScalar()!.ToString();
    }
}
