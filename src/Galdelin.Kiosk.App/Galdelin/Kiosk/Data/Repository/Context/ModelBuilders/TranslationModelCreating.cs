/*
 * Links each Translation to its Service through ServiceId, so a service has a Translations
 * collection.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Services;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class TranslationModelCreating
{
    public static ModelBuilder OnTranslationModelCreating(this ModelBuilder modelBuilder)
    {
        // ClientCascade deletes a service's translations only when they are loaded in the context.
        // The database foreign key itself does not cascade.
        modelBuilder
            .Entity<Translation>()
            .HasOne(t => t.Service)
            .WithMany(s => s.Translations)
            .HasForeignKey(t => t.ServiceId)
            .OnDelete(DeleteBehavior.ClientCascade);

        return modelBuilder;
    }
}
