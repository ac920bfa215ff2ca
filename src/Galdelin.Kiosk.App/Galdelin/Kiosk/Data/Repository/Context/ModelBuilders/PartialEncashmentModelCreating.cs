/*
 * Gives PartialEncashment TimeRemoved a default of SQLite CURRENT_TIMESTAMP, so an insert that
 * leaves out the time stores the UTC time.
 */
using Galdelin.Kiosk.Data.Model.Encashments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PartialEncashmentModelCreating
{
    public static ModelBuilder OnPartialEncashmentCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<PartialEncashment>()
            .Property(x => x.TimeRemoved)
            .HasDefaultValueSql("CURRENT_TIMESTAMP");
        return modelBuilder;
    }
}
