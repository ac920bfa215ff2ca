/*
 * Builds the database connection string by applying the crypto provider's password to the options
 * and reading the string back. The password is kept in DatabaseOptions' static field, so every
 * instance returns the latest one; the file is that of the instance's own options.
 */
using Galdelin.Kiosk.Interfaces.Certificates;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Data.Repository.Providers
{
    public class DbConnectionStringProvider : IDbConnectionStringProvider
    {
        private static string _connectionString;
        private DatabaseOptions _databaseOptions;
        private IDbCryptoProvider _dbCryptoProvider;

        public DbConnectionStringProvider(IOptions<DatabaseOptions> databaseOptions, IDbCryptoProvider dbCryptoProvider)
        {
            // Each instance keeps its own options: a second host in the same process (the tests
            // start one per test) checks, repairs and opens its own file, not the first host's.
            if (_databaseOptions == null)
            {
                _databaseOptions = databaseOptions.Value;
            }

            if (_dbCryptoProvider == null)
            {
                _dbCryptoProvider = dbCryptoProvider;
            }

            UpdatePassword();
        }

        public string GetConnectionString() => _databaseOptions.ConnectionString;

        public string GetDefaultConnectionString() => _databaseOptions.DefaultConnectionString;

        public void UpdatePassword() => SetPassword(_dbCryptoProvider.GetDbPassword());

        /// <summary>
        /// The password must reach the options before their connection string is read back, so
        /// these two lines cannot be swapped.
        /// </summary>
        public void SetPassword(string password)
        {
            _databaseOptions.SetPassword(password);
            _connectionString = _databaseOptions.ConnectionString;
        }
    }
}
