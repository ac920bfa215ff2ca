/*
 * Makes ServicesXButtons the link table between services and buttons, with a composite key named
 * PK_ServicesXButtons, so each pairing can appear only once.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServicesXButtonsModelCreating
{
    public static ModelBuilder OnServicesXButtonsModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ServicesXButtons>()
                    .HasKey(e => new { e.ServiceId, e.ButtonId }).HasName("PK_ServicesXButtons");

        // ClientCascade deletes link rows only when they are loaded in the same context as the
        // deleted Service or Button. The database constraint itself does not cascade, so deleting
        // a row whose links are not loaded can fail.
        modelBuilder.Entity<ServicesXButtons>()
                    .HasOne(x => x.Service)
                    .WithMany(s => s.ServicesXButtons)
                    .HasForeignKey(x => x.ServiceId)
                    .OnDelete(DeleteBehavior.ClientCascade);

        modelBuilder.Entity<ServicesXButtons>()
                    .HasOne(x => x.Button)
                    .WithMany(b => b.ServicesXButtons)
                    .HasForeignKey(x => x.ButtonId)
                    .OnDelete(DeleteBehavior.ClientCascade);

        return modelBuilder;
    }
}
