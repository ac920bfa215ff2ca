/*
 * Adds a unique index on ServiceGroup Id and makes IsHidden default to false in the database.
 * Groups are therefore visible unless IsHidden is set.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Services;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServiceGroupModelCreating
{
    public static ModelBuilder OnServiceGroupModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<ServiceGroup>()
            .HasIndex(x => x.Id)
            .IsUnique();

        modelBuilder
            .Entity<ServiceGroup>()
            .Property(x => x.IsHidden)
            .HasDefaultValue(false);

        return modelBuilder;
    }
}
