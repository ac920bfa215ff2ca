/*
 * Makes ServicesXServiceGroups the link table between services and service groups, with a
 * composite key named PK_ServicesXServiceGroups, so each service and group pair appears at most
 * once.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Services;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServicesXServiceGroupsModelCreating
{
    public static ModelBuilder OnServicesXServiceGroupsModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ServicesXServiceGroups>()
                    .HasKey(e => new { e.ServiceId, e.ServiceGroupId }).HasName("PK_ServicesXServiceGroups");

        // Both relationships use ClientCascade. EF removes link rows only when they are tracked at
        // delete time. Untracked links stay in the database and can cause the delete of a Service
        // or ServiceGroup to fail.
        modelBuilder.Entity<ServicesXServiceGroups>()
                    .HasOne(x => x.Service)
                    .WithMany(s => s.ServicesXServiceGroups)
                    .HasForeignKey(x => x.ServiceId)
                    .OnDelete(DeleteBehavior.ClientCascade);

        modelBuilder.Entity<ServicesXServiceGroups>()
                    .HasOne(x => x.ServiceGroup)
                    .WithMany(g => g.ServicesXServiceGroups)
                    .HasForeignKey(x => x.ServiceGroupId)
                    .OnDelete(DeleteBehavior.ClientCascade);

        return modelBuilder;
    }
}
