/*
 * Compacts the local database when the last compaction is over a week old.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.DBUtils;

public class VacuumDb : IRequest<Unit>
{
}
