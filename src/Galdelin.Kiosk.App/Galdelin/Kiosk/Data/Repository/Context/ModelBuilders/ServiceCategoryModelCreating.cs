/*
 * Adds a unique index on ServiceCategory Id, so the database rejects a second category with the
 * same Id, and returns the builder for chaining.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Services;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServiceCategoryModelCreating
{
    public static ModelBuilder OnServiceCategoryModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<ServiceCategory>()
            .HasIndex(x => x.Id)
            .IsUnique();

        return modelBuilder;
    }
}
