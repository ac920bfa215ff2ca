/*
 * Vacuums the database at most about once every seven days. It compares the stored time of the
 * last vacuum with the local clock and, once the vacuum is done, records the new time in the
 * settings.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.DBUtils;
using Galdelin.Kiosk.Data.Repository.DbServices;
using MediatR;
using SettingsConfig;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.DBUtils;

public class DBServiceHandler : IRequestHandler<VacuumDb, Unit>
{
    private readonly IDbService _dbService;
    private readonly SettingsManager _settingsManager;
    protected Settings Settings => _settingsManager.Settings;

    public DBServiceHandler(IDbService dbService,
        SettingsManager settingsManager)
    {
        _dbService = dbService;
        _settingsManager = settingsManager;
    }

    public async Task<Unit> Handle(VacuumDb request, CancellationToken cancellationToken)
    {
        // Example: a last vacuum 8 days ago passes the check and runs; one 6 days ago is skipped
        // and only Unit is returned.
        if (Settings.LastDbVacuum < DateTime.Now.AddDays(-7))
        {
            await _dbService.VacuumDb(cancellationToken);
            // The time is updated only after the vacuum succeeds, so a vacuum that throws keeps
            // the old time and is tried again on the next request.
            Settings.LastDbVacuum = DateTime.Now;
            // Save persists the new time through the settings manager so the interval check can
            // use it later.
            _settingsManager.Save();
        }

        return Unit.Value;
    }
}
