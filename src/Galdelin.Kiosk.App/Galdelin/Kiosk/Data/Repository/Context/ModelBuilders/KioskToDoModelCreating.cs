/*
 * Sets Id as the KioskToDo key and makes Message a required, non-null column.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.KioskToDos;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class KioskToDoModelCreating
{
    public static ModelBuilder OnKioskToDoModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<KioskToDo>(entity =>
        {
            entity.HasKey(e => e.Id);

            // The database never generates this key, so callers must assign Id themselves, and two
            // items with the same Id fail on save.
            entity.Property(e => e.Id)
                .ValueGeneratedNever();

            entity.Property(e => e.Message)
                .IsRequired();
        });

        return modelBuilder;
    }
}
