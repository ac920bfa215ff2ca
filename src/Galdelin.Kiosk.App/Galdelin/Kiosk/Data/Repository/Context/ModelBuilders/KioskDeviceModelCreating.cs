/*
 * Gives KioskDevice TimeOccured a database default of SQLite CURRENT_TIMESTAMP, which fills the
 * column with the UTC time when an insert leaves it out.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class KioskDeviceModelCreating
{
    public static ModelBuilder OnKioskDeviceModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<KioskDevice>()
            .Property(x => x.TimeOccured)
            .HasDefaultValueSql("CURRENT_TIMESTAMP");

        return modelBuilder;
    }
}
