namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// The database password of DatabaseOptions and the SQLite provider are per process: the database
/// tests run one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class DatabaseCollection
{
    public const string Name = "Database";
}
