/*
 * Puts a unique index on DetailsDictionary Key, so saving two entries with the same key fails at
 * the database instead of both being stored.
 */
using Galdelin.Kiosk.Data.Model.Details;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class DetailsDictionaryModelCreating
{
    public static ModelBuilder OnDetailsDictionaryModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<DetailsDictionary>()
            .HasIndex(x => x.Key)
            .IsUnique();

        return modelBuilder;
    }
}
