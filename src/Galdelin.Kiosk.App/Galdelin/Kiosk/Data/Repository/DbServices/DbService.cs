using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.Providers;
using Galdelin.Kiosk.Interfaces.Certificates;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using Serilog;
using ILogger = Serilog.ILogger;
using SQLitePCL;
using System.Data;
using DependencyManager = Galdelin.Kiosk.Utilities.Common.DI.DependencyManager;

namespace Galdelin.Kiosk.Data.Repository.DbServices;

class DbService : IDbService
{
	public const string FileName = "kiosk.db";
	private static readonly ILogger Logger;

	private readonly IOptions<DatabaseOptions> _databaseOptions;
	private readonly IDbCryptoService _dbCryptoService;
	private readonly IDbConnectionStringProvider _connectionStringProvider;
	private readonly IDbCryptoProvider _dbCryptoProvider;
	private readonly SettingsConfig.SettingsManager _settingsManager;
	private readonly IEventLogService _eventLogService;

	/// <summary>
	/// Static, so every DbService instance shares it; Monitor locks are re-entrant, which lets
	/// IntegrityCheckAndRecreateIfDamaged call Create and Recreate, and those touch Connection,
	/// while it already holds the lock.
	/// </summary>
	private static readonly object _locker = new();

	protected string ConnectionStr => _connectionStringProvider.GetConnectionString();

	protected string DbPath => _databaseOptions.Value.DbPath;

	protected SettingsConfig.Settings Settings => _settingsManager.Settings;

	private SqliteConnection _connection;
	/// <summary>
	/// Opens the connection on first use and then returns the cached one until CloseConnections
	/// clears it; a failure to open is logged, not thrown.
	/// </summary>
	protected SqliteConnection Connection
	{
		get
		{
			lock (_locker)
			{
				if (_connection != null) return _connection;

				SqliteConnection connection = null;
				try
				{
					connection = new SqliteConnection(ConnectionStr);
					connection.Open();
					_connection = connection;
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message);
				}

				return connection;
			}
		}
	}


	static DbService()
	{
		Logger = Log.ForContext<DbService>();
		// Selects SQLite3 Multiple Ciphers (SQLCipher's format, see DatabaseOptions) before any connection is created, and freezing it
		// stops later code from swapping the provider.
		raw.SetProvider(new SQLite3Provider_sqlite3mc());
		raw.FreezeProvider();
	}

	public DbService(IOptions<DatabaseOptions> databaseOptions, IDbCryptoService dbCryptoService,
		IDbConnectionStringProvider connectionStringProvider, IDbCryptoProvider dbCryptoProvider,
		SettingsConfig.SettingsManager settingsManager, IEventLogService eventLogService)
	{
		_databaseOptions = databaseOptions;
		_dbCryptoService = dbCryptoService;
		_connectionStringProvider = connectionStringProvider;
		_dbCryptoProvider = dbCryptoProvider;
		_settingsManager = settingsManager;
		_eventLogService = eventLogService;
	}

	public bool DbExists() => File.Exists(_databaseOptions.Value.DbPath);

	public void CreateDbIfNotExist()
	{
		if (!DbExists())
		{
			Logger.Warning("Бд не існує, створення нової БД.");
			Create();
			Logger.Information("Створено пустий файл БД.");
			AddToEventLog(EventSource.Kiosk, EventCode.DbCreated, "БД не було знайдено, створена нова БД.");
		}
	}

	/// <summary>
	/// Returns the check result from before any rebuild, so false means the file was replaced, not
	/// that the database is still damaged.
	/// </summary>
	public bool IntegrityCheckAndRecreateIfDamaged()
	{
		lock (_locker)
		{
			CreateDbIfNotExist();
			Logger.Information("Перевірка бд на цілісність");

			var balanceResult = IntegrityCheck(out var message);

			if (!balanceResult)
			{
				Logger.Information("БД пошкоджена, створення нової БД...");
				AddToEventLog(EventSource.Kiosk, EventCode.DbCorrupted, $"БД пошкоджена: {message}");

				Recreate();

				Logger.Information("БД створено успішно.");
			}
			else
			{
				Logger.Information("Перевірка на цілісність пройшла успішно.");
			}

			return balanceResult;
		}
	}

	public void ConfigureDb()
	{
		try
		{
			using (var command = Connection.CreateCommand())
			{
				// WAL lets readers proceed during a write, busy_timeout makes a locked database
				// wait up to 5000 ms before failing, and cache_size is read from settings on each
				// call.
				command.CommandText = $@"
                        PRAGMA journal_mode = WAL;
                        PRAGMA busy_timeout = 5000;
                        PRAGMA cache_size = {Settings.DbCachePages}; 
                    ";

				command.ExecuteNonQuery();
			}

			// A connection pooled before the switch to WAL can no longer read the file (SQLite3MC
			// in SQLCipher's format answers "file is not a database"), so the pool starts afresh.
			SqliteConnection.ClearAllPools();
		}
		catch (Exception ex)
		{
			Logger.Error(ex, ex.Message);
		}
	}

	public bool IntegrityCheck(out string message)
	{
		var dbMessage = message = string.Empty;

		try
		{
			using var command = new SqliteCommand("PRAGMA integrity_check;", Connection);
			using var reader = command.ExecuteReader();
			// SQLite returns a single row holding ok for a healthy file; only that first row is
			// read, and no row, an exception text or any other text counts as damage and is copied
			// to message, which stays empty on success.
			if (reader.HasRows)
			{
				reader.Read();
				dbMessage = reader.GetString(reader.GetOrdinal("integrity_check"));
			}
		}
		catch (Exception e)
		{
			dbMessage = e.Message;
		}

		var result = dbMessage == "ok";

		if (!result)
		{
			Logger.Error(dbMessage);
			message = dbMessage;
		}

		return result;
	}

	public void Recreate(bool withoutCert = false)
	{
		lock (_locker)
		{
			// Neither this connection nor a pooled one may hold the file open when it is moved.
			CloseConnections();

			if (File.Exists(DbPath))
			{
				var directory = Path.Combine(Path.GetDirectoryName(DbPath)!, "Backup");
				Directory.CreateDirectory(directory);
				// The backup name is kiosk.db plus a local timestamp in the pattern
				// _dd-MM-yyyy_HH-mm-ss and .bak, kept in a Backup folder next to the database.
				var bkFileName = Path.Combine(directory, FileName + DateTime.Now.ToString("_dd-MM-yyyy_HH-mm-ss") + ".bak");
				File.Move(DbPath, bkFileName);
			}

			Create();
			Connection.Open();

			AddToEventLog(EventSource.Kiosk, EventCode.DbCreated, "Перестворення БД");
		}
	}

	/// <summary>
	/// Unlike Recreate, does nothing and returns false when there is no file to back up.
	/// </summary>
	public bool RecreateDBIfExist()
	{
		var result = false;
		lock (_locker)
		{
			if (File.Exists(DbPath))
			{
				CloseConnections();

				var directory = Path.Combine(Path.GetDirectoryName(DbPath)!, "Backup");
				Directory.CreateDirectory(directory);
				var bkFileName = Path.Combine(directory, FileName + DateTime.Now.ToString("_dd-MM-yyyy_HH-mm-ss") + ".bak");
				File.Move(DbPath, bkFileName);

				Create();
				Connection.Open();

				AddToEventLog(EventSource.Kiosk, EventCode.DbCreated, "Перестворення БД з перейменуванням наявної.");
				result = true;
			}
		}

		return result;
	}

	public void Create()
	{
		lock (_locker)
		{
			var filename = DbPath;
			var directoryName = Path.GetDirectoryName(filename);
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName!);
			}

			// Running a query through Connection is what opens the database here; the true or
			// false result is ignored.
			CheckConnection();
		}
	}

	/// <summary>
	/// Rewrites the whole file to reclaim free pages; errors and cancellation are logged rather
	/// than thrown.
	/// </summary>
	public async Task VacuumDb(CancellationToken token = default)
	{
		try
		{
			Logger.Information("Стиснення локальної БД...");
			using (var cmd = new SqliteCommand("VACUUM", Connection))
			{
				await cmd.ExecuteNonQueryAsync(token);
			}

			Logger.Information("Локальна БД стиснена.");
		}
		catch (Exception ex)
		{
			Logger.Error(ex, ex.Message);
		}
	}

	public void WaitAndReleaseMigrationLock(TimeSpan? timeout = null)
	{
		try
		{
			// The same span limits both the age of a found lock and the total time spent waiting.
			timeout ??= TimeSpan.FromMinutes(5);

			Logger.Warning("Перевірка наявності заблокованих міграцій...");

			using (var checkCommand = Connection.CreateCommand())
			{
				checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='__EFMigrationsLock';";
				var tableExists = checkCommand.ExecuteScalar();

				if (tableExists == null)
				{
					Logger.Information("Таблиця __EFMigrationsLock ще не створена. Пропускаємо перевірку.");
					return;
				}
			}

			var startTime = DateTime.UtcNow;

			while (true)
			{
				using var command = Connection.CreateCommand();
				command.CommandText = "SELECT Id, Timestamp FROM __EFMigrationsLock LIMIT 1;";

				using var reader = command.ExecuteReader();

				if (!reader.Read())
				{
					Logger.Information("Локів немає. Перевірка пройдена.");
					break;
				}

				// The stored timestamp is read as UTC. Example with the default five minutes: a
				// lock two minutes old is polled every five seconds and is deleted once it is over
				// five minutes old or this loop has waited over five minutes, whichever comes
				// first.
				var timestamp = DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc);
				var lockAge = DateTime.UtcNow - timestamp;

				Logger.Warning($"Знайдено лок міграції. Час блокування: {timestamp}, тривалість {lockAge.TotalMinutes:F1} хв.");

				if (lockAge > timeout)
				{
					reader.Close();

					using var deleteCommand = Connection.CreateCommand();
					// Removes every lock row, not only the one that was read.
					deleteCommand.CommandText = "DELETE FROM __EFMigrationsLock;";
					deleteCommand.ExecuteNonQuery();

					Logger.Warning("Таймаут перевищено. Лок видалено примусово.");
					break;
				}

				Thread.Sleep(5000);

				if (DateTime.UtcNow - startTime > timeout)
				{
					reader.Close();

					using var deleteCommand = Connection.CreateCommand();
					deleteCommand.CommandText = "DELETE FROM __EFMigrationsLock;";
					deleteCommand.ExecuteNonQuery();

					Logger.Warning("Загальний час очікування перевищив таймаут. Лок видалено.");
					break;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Помилка при перевірці/видаленні міграційного локу");
		}
	}

	private bool CheckConnection()
	{
		try
		{
			var sql = "SELECT name FROM main.sqlite_master WHERE type = 'table'";

			using var command = new SqliteCommand(sql, Connection);
			command.ExecuteNonQuery();

			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public void AddToEventLog(EventSource eventSource, EventCode eventCode, string? data = null) =>
		_eventLogService.AddToEventLog(eventSource, eventCode, data);

	public void CloseConnections()
	{
		SqliteConnection.ClearAllPools();

		// Dropping the cached field makes the next Connection access open a new connection.
		_connection?.Close();
		_connection?.Dispose();
		_connection = null;

		// Forcing collection and finalizers releases connections that were dropped without being
		// disposed, before Recreate moves the file.
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
}
