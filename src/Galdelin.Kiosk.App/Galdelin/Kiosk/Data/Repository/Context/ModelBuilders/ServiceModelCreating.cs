/*
 * Configures the Service table.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Services;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServiceModelCreating
{
    public static ModelBuilder OnServiceModelCreating(this ModelBuilder modelBuilder)
    {
        // This index on ParentButtonId is not unique, so it speeds up lookups by parent button
        // while allowing many services to share one.
        modelBuilder
            .Entity<Service>()
            .HasIndex(x => x.ParentButtonId);

        // The four boolean flags below all default to false in the database. EF leaves false out
        // of the insert, so a new service starts with every flag off unless the code sets it to
        // true.
        modelBuilder
            .Entity<Service>()
            .Property(x => x.OnlineValidation)
            .HasDefaultValue(false);

        modelBuilder
            .Entity<Service>()
            .Property(x => x.Activated)
            .HasDefaultValue(false);

        modelBuilder
            .Entity<Service>()
            .Property(x => x.IntegrityData)
            .HasDefaultValue(false);

        modelBuilder
            .Entity<Service>()
            .Property(x => x.IsPayoutService)
            .HasDefaultValue(false);

        return modelBuilder;
    }
}
