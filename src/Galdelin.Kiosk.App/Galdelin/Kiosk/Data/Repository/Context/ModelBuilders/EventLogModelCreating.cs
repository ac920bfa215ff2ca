/*
 * Gives EventLog TimeOccured a database default of SQLite CURRENT_TIMESTAMP, so rows inserted
 * without a time get the UTC insert time.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class EventLogModelCreating
{
    public static ModelBuilder OnEventLogModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<EventLog>()
            .Property(x => x.TimeOccured)
            .HasDefaultValueSql("CURRENT_TIMESTAMP");

        return modelBuilder;
    }
}
