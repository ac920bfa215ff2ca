/*
 * Changes the SQLCipher key of the local database. SetDbPassword opens a connection with the given
 * connection string and skips the work when the requested password matches the current one and the
 * file reads with it. Otherwise it rekeys, a keyed file inside an exclusive transaction, and then
 * tells the connection string provider to update its password. The parameterless ResetDbPassword
 * fetches the password and connection string and delegates to SetDbPassword. The DatabaseFacade
 * overload rekeys the context's own connection directly. Both paths first ask the lazily resolved
 * IDbService to close its connections.
 */
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Certificates;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Data.Common;


namespace Galdelin.Kiosk.Data.Repository.DbServices
{
    public class DbCryptoService : IDbCryptoService
    {
        /// <summary>
        /// Supplies the connection string used by the parameterless ResetDbPassword.
        /// </summary>
        private readonly Galdelin.Kiosk.Data.Repository.Providers.IDbConnectionStringProvider _connectionStringProvider;
        private readonly IDbCryptoProvider _dbCryptoProvider;
        /// <summary>
        /// This instance receives UpdatePassword after a rekey.
        /// </summary>
        private readonly Galdelin.Kiosk.Data.Repository.Providers.IDbConnectionStringProvider _dbConnectionStringProvider;

        /// <summary>
        /// Lazy, so IDbService is resolved only when CloseConnections first runs, not when this
        /// service is constructed.
        /// </summary>
        private readonly Lazy<IDbService> _dbService;
        private readonly IEventLogService _eventLogService;
        private static readonly ILogger Logger = Log.ForContext(typeof(DbCryptoService));

        public DbCryptoService(Galdelin.Kiosk.Data.Repository.Providers.IDbConnectionStringProvider connectionStringProvider,
            IDbCryptoProvider dbCryptoProvider,
            Galdelin.Kiosk.Data.Repository.Providers.IDbConnectionStringProvider dbConnectionStringProvider,
            Lazy<IDbService> dbService,
            IEventLogService eventLogService)
        {
            _connectionStringProvider = connectionStringProvider;
            _dbCryptoProvider = dbCryptoProvider;
            _dbConnectionStringProvider = dbConnectionStringProvider;
            _dbService = dbService;
            _eventLogService = eventLogService;
        }

        public void SetDbPassword(string password, string connectionString)
        {
            Logger.Information("Перевірка та встановлення пароля на БД.");
            CloseConnections();

            var builder = new SqliteConnectionStringBuilder(connectionString);
            // This is the key already in the connection string, which Microsoft.Data.Sqlite
            // applies when the connection opens.
            var currentPassword = builder.Password;

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();

                // Matching strings alone do not show that the file is keyed with them, so a read
                // must also succeed. The DbPasswordSet event is still logged on this early return.
                if (password == currentPassword && TryOpenWithPassword(connection))
                {
                    Logger.Information("База даних вже має цей пароль. Пропускаємо rekey.");
                    _eventLogService.AddToEventLog(EventSource.Db, EventCode.DbPasswordSet);
                    return;
                }

                ExecuteRekey(connection, password, !string.IsNullOrEmpty(currentPassword));
            }

            // Оновлюємо пароль лише якщо rekey реально виконувався
            _dbConnectionStringProvider.UpdatePassword();

            _eventLogService.AddToEventLog(EventSource.Db, EventCode.DbPasswordSet);
            Logger.Information("Пароль на БД встановлено.");
        }
        private bool TryOpenWithPassword(SqliteConnection connection)
        {
            try
            {
                using var command = connection.CreateCommand();
                // Reading sqlite_master makes SQLCipher decrypt a page, so a wrong key fails here;
                // any exception becomes false.
                command.CommandText = "SELECT count(*) FROM sqlite_master;";
                command.ExecuteScalar();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ExecuteRekey(SqliteConnection connection, string password, bool keyed)
        {
            Logger.Information("Виконуємо rekey/встановлення нового пароля...");

            using var command = connection.CreateCommand();

            // 1. Отримуємо екранований пароль
            command.CommandText = "SELECT quote($password);";
            command.Parameters.AddWithValue("$password", password);
            var safePassword = (string)command.ExecuteScalar();

            // 2. Очищаємо параметри команди
            command.Parameters.Clear();

            // 3. Налаштування для сучасних версій SQLCipher
            // A plain file (no key in the connection string) takes its first key through a VACUUM,
            // which SQLite3 Multiple Ciphers runs to make room for the cipher in each page and which
            // no transaction may enclose, so only a keyed file is rekeyed inside one.
            command.CommandText = @"
                PRAGMA cipher_memory_security = OFF;
                PRAGMA synchronous = OFF; 
            " + (keyed ? "BEGIN EXCLUSIVE;" : "");
            // For a keyed file, the exclusive lock is taken before any page is re-encrypted.
            command.ExecuteNonQuery();

            try
            {
                // 4. Виконуємо rekey
                command.CommandText = "PRAGMA rekey = " + safePassword;
                command.ExecuteNonQuery();

                if (keyed)
                {
                    command.CommandText = "COMMIT;";
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                // A failed rekey of a keyed file is rolled back; either way the original exception
                // is rethrown, so SetDbPassword never reaches UpdatePassword.
                if (keyed)
                {
                    command.CommandText = "ROLLBACK;";
                    command.ExecuteNonQuery();
                }
                throw;
            }
            finally
            {
                // Відновлюємо захист пам'яті
                command.CommandText = @"
                    PRAGMA synchronous = FULL;
                    PRAGMA cipher_memory_security = ON;
                ";
                // Runs after both commit and rollback, restoring the settings switched off before
                // the transaction.
                command.ExecuteNonQuery();
            }
        }


        // ----------------------------
        // Reset DB Password
        // ----------------------------

        public void ResetDbPassword()
        {
            var password = _dbCryptoProvider.GetDbPassword();

            // A null or empty password leaves the database untouched and logs nothing.
            if (string.IsNullOrEmpty(password))
                return;

            var connectionString = _connectionStringProvider.GetConnectionString();

            SetDbPassword(password, connectionString);
        }


        /// <summary>
        /// Unlike SetDbPassword, this overload always rekeys, with no current-password check, no
        /// transaction and no event log entry.
        /// </summary>
        public void ResetDbPassword(DatabaseFacade db)
        {
            Logger.Information("Встановлення пароля на БД.");
            CloseConnections();

            var password = _dbCryptoProvider.GetDbPassword();

            using (var connection = db.GetDbConnection())
            {
                connection.Open();
                using var command = connection.CreateCommand();

                command.CommandText = "SELECT quote($passwd);";

                var parameter = command.CreateParameter();
                parameter.ParameterName = "$passwd";
                parameter.Value = password;
                command.Parameters.Add(parameter);

                var safePassword = (string)command.ExecuteScalar();

                command.CommandText = "PRAGMA rekey = " + safePassword;
                command.Parameters.Clear();

                command.ExecuteNonQuery();
            }

            _dbConnectionStringProvider.UpdatePassword();

            Logger.Information("Пароль на БД встановлено.");
        }

        private void CloseConnections()
        {
            _dbService.Value.CloseConnections();
        }
    }
}
