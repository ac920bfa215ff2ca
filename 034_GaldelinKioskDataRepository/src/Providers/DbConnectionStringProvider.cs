/*
 * Builds the database connection string by applying the crypto provider's password to the options
 * and reading the string back, keeping the result in a static field so every instance returns the
 * latest value.
 */
using Galdelin.Kiosk.Interfaces.Certificates;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Data.Repository.Providers
{
    public class DbConnectionStringProvider : IDbConnectionStringProvider
    {
        private static string _connectionString;
        private static DatabaseOptions _databaseOptions;
        private IDbCryptoProvider _dbCryptoProvider;

        public DbConnectionStringProvider(IOptions<DatabaseOptions> databaseOptions, IDbCryptoProvider dbCryptoProvider)
        {
            // The options are static, so only the first instance ever stores them; later instances
            // reuse them.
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

        public string GetConnectionString() => _connectionString;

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
