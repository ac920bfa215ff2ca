using System.Security.Cryptography.X509Certificates;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Interfaces.Certificates;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// kiosk.db as the program's start leaves it: checked, keyed, configured and migrated; and its key
/// changed when the kiosk's certificate changes.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class DatabaseStartTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    /// <summary>
    /// Pooling is turned off, so no pooled connection holds the file or an old key after the call.
    /// The result is the first column of the first row of the first statement that returns rows;
    /// with CREATE; INSERT; SELECT, that is the SELECT.
    /// </summary>
    private static object Scalar(string connectionString, string sql)
    {
        using var connection = new SqliteConnection(connectionString + ";Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    [Fact]
    public async Task Start_leaves_kiosk_db_migrated_keyed_in_wal_mode_with_the_settings_cache_size()
    {
        await using var context = host.Context();
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        // Each distinct table name in the EF model must match exactly one table in sqlite_master.
        foreach (string table in context.Model.GetEntityTypes().Select(e => e.GetTableName()).Distinct())
            Assert.Equal(1L, Scalar(host.ConnectionString, $"SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '{table}'"));
        // Three languages are seeded, which the later checks also rely on.
        Assert.Equal(3, await context.Languages.CountAsync());

        // The pragma interceptor runs on every connection the context opens.
        await context.Database.OpenConnectionAsync();
        await using var command = context.Database.GetDbConnection().CreateCommand();
        command.CommandText = "PRAGMA cache_size";
        int cachePages = host.App.Services.GetRequiredService<SettingsManager>().Settings.DbCachePages;
        Assert.Equal((long)cachePages, await command.ExecuteScalarAsync());

        // The journal mode is read on a separate raw connection: WAL is stored in the file itself,
        // not just set for each connection.
        Assert.Equal("wal", Scalar(host.ConnectionString, "PRAGMA journal_mode"));
        // An empty Password leaves the key out of the connection string, so reading the encrypted
        // file fails.
        string withoutKey = new SqliteConnectionStringBuilder(host.ConnectionString) { Password = "" }.ToString();
        Assert.Throws<SqliteException>(() => Scalar(withoutKey, "SELECT count(*) FROM Languages"));
    }

    [Fact]
    public async Task A_new_certificate_rekeys_kiosk_db_and_the_old_key_no_longer_opens_it()
    {
        var accessor = host.App.Services.GetRequiredService<ICertificateAccessor>();
        // The current certificate and connection string are saved, so the finally block can rekey
        // back and the end of the test can compare against them.
        X509Certificate2 previous = accessor.Certificate;
        string oldKey = host.ConnectionString;
        using X509Certificate2 certificate = DatabaseHost.NewCertificate("kiosk-db-rekey");
        // As the certificate commands (019) do: the crypto service is at hand before the import.
        var crypto = host.App.Services.GetRequiredService<IDbCryptoService>();
        try
        {
            accessor.NewCertificateImported(certificate);
            // ResetDbPassword derives the key from the newly imported certificate and rekeys the
            // file, so the provider now returns a different connection string.
            crypto.ResetDbPassword();

            string newKey = host.ConnectionString;
            Assert.NotEqual(oldKey, newKey);
            Assert.Equal(3L, Scalar(newKey, "SELECT count(*) FROM Languages"));
            // After the rekey, the previous key no longer opens the file.
            Assert.Throws<SqliteException>(() => Scalar(oldKey, "SELECT count(*) FROM Languages"));
            await using (var context = host.Context())
                Assert.Equal(3, await context.Languages.CountAsync());

            // The same certificate again: the key is already set, nothing is rekeyed.
            crypto.ResetDbPassword();
            // With an unchanged certificate, the connection string stays the same and the new key
            // still opens the file.
            Assert.Equal(newKey, host.ConnectionString);
            Assert.Equal(3L, Scalar(newKey, "SELECT count(*) FROM Languages"));
        }
        finally
        {
            crypto = host.App.Services.GetRequiredService<IDbCryptoService>();
            // The previous certificate comes back and the file is rekeyed to it, so the rest of
            // the class runs on the original key.
            accessor.NewCertificateImported(previous);
            crypto.ResetDbPassword();
        }
        // Back on the old certificate, the connection string is exactly the one from before, so
        // the key depends on the certificate.
        Assert.Equal(oldKey, host.ConnectionString);
        Assert.Equal(3L, Scalar(oldKey, "SELECT count(*) FROM Languages"));
    }

    [Fact]
    public void A_plain_database_takes_its_first_key_and_opens_with_it_afterwards()
    {
        // A random file name in the temp directory keeps the plain database away from the kiosk's
        // own files.
        string path = Path.Combine(Path.GetTempPath(), $"kiosk-plain-{Guid.NewGuid():N}.db");
        string plain = new Galdelin.Kiosk.Data.Repository.DatabaseOptions { DbPath = path }.DefaultConnectionString;
        try
        {
            // A table with one row is created without any key, so the file starts out unencrypted.
            Assert.Equal(1L, Scalar(plain, "CREATE TABLE Notes (Id INTEGER); INSERT INTO Notes VALUES (1); SELECT count(*) FROM Notes"));

            // SetDbPassword puts a first key on the unencrypted file that already exists and keeps
            // its data.
            host.App.Services.GetRequiredService<IDbCryptoService>().SetDbPassword("first-key", plain);

            string keyed = new SqliteConnectionStringBuilder(plain) { Password = "first-key" }.ToString();
            Assert.Equal(1L, Scalar(keyed, "SELECT count(*) FROM Notes"));
            // The connection string without a key no longer opens the file.
            Assert.Throws<SqliteException>(() => Scalar(plain, "SELECT count(*) FROM Notes"));
        }
        finally
        {
            // Clearing all pools closes any pooled connection to the file before it is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(path);
        }
    }
}

/// <summary>
/// A kiosk.db the start cannot read is kept in Backup and made again.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class DamagedDatabaseTests
{
    [Fact]
    public async Task A_damaged_kiosk_db_is_kept_in_Backup_and_made_again_at_the_next_start()
    {
        // A certificate made for this test decides the database key, whatever certificate the
        // store holds.
        DatabaseHost.UseCertificate(DatabaseHost.NewCertificate("kiosk-db-damaged"));
        try
        {
            await StartAgainAfterDamage();
        }
        finally
        {
            // Null switches the kiosk back to the certificate in the store, and clearing the pools
            // releases the database files.
            DatabaseHost.UseCertificate(null);
            SqliteConnection.ClearAllPools();
        }
    }

    private static async Task StartAgainAfterDamage()
    {
        string path;
        // The first app is only built and disposed; it gives the kiosk.db path that the second app
        // reuses.
        await using (WebApplication first = DatabaseHost.Build())
            path = DatabaseHost.DbPathOf(first.Services
                .GetRequiredService<Galdelin.Kiosk.Data.Repository.Providers.IDbConnectionStringProvider>().GetConnectionString());
        // Pooled connections are closed first, so nothing still has the file open when it is
        // overwritten.
        SqliteConnection.ClearAllPools();
        // 8192 repeated 'x' bytes are not an SQLite file, so the next start cannot read it.
        byte[] damaged = Enumerable.Repeat((byte)'x', 8192).ToArray();
        File.WriteAllBytes(path, damaged);
        // The WAL and shared-memory files are deleted, so only the overwritten main file is left
        // for the next start.
        File.Delete(path + "-wal");
        File.Delete(path + "-shm");
        string backup = Path.Combine(Path.GetDirectoryName(path)!, "Backup");
        // The backup count is taken beforehand, so exactly one new file can be required
        // afterwards.
        int backupsBefore = Directory.Exists(backup) ? Directory.GetFiles(backup).Length : 0;

        // Building the second app on the same path is enough: the assertions below run without
        // starting it.
        await using WebApplication second = DatabaseHost.Build($"--Database:DbPath={path}");

        // Exactly one backup named kiosk.db_*.bak must hold the damaged bytes unchanged.
        string kept = Assert.Single(Directory.GetFiles(backup, "kiosk.db_*.bak").Where(f => File.ReadAllBytes(f).SequenceEqual(damaged)));
        Assert.Equal(backupsBefore + 1, Directory.GetFiles(backup).Length);
        await using var context = second.Services
            .GetRequiredService<Galdelin.Kiosk.Data.Repository.Context.Factory.IKioskDbContextFactory>().CreateDbContext();
        // The new kiosk.db is seeded again and fully migrated.
        Assert.Equal(3, await context.Languages.CountAsync());
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
    }
}
