/*
 * Declares the database lifecycle operations: event logging, creation, recreation, integrity
 * checks, vacuuming, closing connections and waiting for the migration lock to be released.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Data.Repository.DbServices;

public interface IDbService
{
    void AddToEventLog(EventSource eventSource, EventCode eventCode, string? data = null);

    void CloseConnections();

    void ConfigureDb();

    void Create();

    void CreateDbIfNotExist();

    bool DbExists();

    bool IntegrityCheck(out string message);

    bool IntegrityCheckAndRecreateIfDamaged();

    void Recreate(bool withoutCert = false);

    bool RecreateDBIfExist();

    Task VacuumDb(CancellationToken token = default);

    void WaitAndReleaseMigrationLock(TimeSpan? timeout = null);
}
