/*
 * Gives TerminalEvaluationCount StartTime a default of the current time converted to local time,
 * unlike the other tables, whose defaults stay in UTC.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class TerminalEvaluationCountModelCreating
{
    public static ModelBuilder OnTerminalEvaluationCountModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<TerminalEvaluationCount>()
            .Property(x => x.StartTime)
            .HasDefaultValueSql("DATETIME(CURRENT_TIMESTAMP, 'localtime')");

        return modelBuilder;
    }
}
