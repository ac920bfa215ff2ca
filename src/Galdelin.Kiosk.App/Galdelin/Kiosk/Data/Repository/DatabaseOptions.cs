/*
 * Holds database settings bound from configuration and builds SQLite connection strings that open
 * or create the file at DbPath with foreign keys off. The password lives in a static field, so it
 * is shared by every instance.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Data.Repository;

public class DatabaseOptions
{
    /// <summary>
    /// Static, so SetPassword on any instance, including one bound by the options system, changes
    /// ConnectionString for all of them.
    /// </summary>
    private static string _cryptoDatabasePassword;

    /// <summary>
    /// SQLite3 Multiple Ciphers reads and writes the file in SQLCipher 4's format (URI parameters).
    /// </summary>
    private const string SqlCipherFormat = "cipher=sqlcipher&legacy=4";
    
    public string DbPath { get; set; }
    
    public string ConnectionString
    {
        get
        {
            string dbPath = DbPath;

            // Build connection string
            var connectionStringBuilder = new SqliteConnectionStringBuilder($"Data Source=file:{dbPath}?{SqlCipherFormat};Foreign Keys=False;")
            {
                Mode = SqliteOpenMode.ReadWriteCreate
            };

            // A null or empty password leaves the Password keyword out of the string entirely.
            if(!string.IsNullOrEmpty(_cryptoDatabasePassword))
                connectionStringBuilder.Password = _cryptoDatabasePassword;
            
            var connectionString = connectionStringBuilder.ToString();

            return connectionString;
        }
    }
    
    /// <summary>
    /// Never includes the password, even after SetPassword has been called.
    /// </summary>
    public string DefaultConnectionString
    {
        get
        {
            string dbPath = DbPath;

            // Build connection string
            var connectionStringBuilder = new SqliteConnectionStringBuilder($"Data Source=file:{dbPath}?{SqlCipherFormat};Foreign Keys=False;")
            {
                Mode = SqliteOpenMode.ReadWriteCreate
            };

            var connectionString = connectionStringBuilder.ToString();

            return connectionString;
        }
    }
    
    public void SetPassword(string password)
    {
        _cryptoDatabasePassword = password;
    }
    
    public int TimeoutIntervalInSeconds { get; set; } = 30;
}
