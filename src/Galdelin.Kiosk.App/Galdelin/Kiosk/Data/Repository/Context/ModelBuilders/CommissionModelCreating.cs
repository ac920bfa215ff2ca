/*
 * Adds a unique index on the Commission Id column and hands the same builder back, so this step
 * can be chained with the other model setup calls.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class CommissionModelCreating
{
    public static ModelBuilder OnCommissionModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<Commission>()
            .HasIndex(x => x.Id)
            .IsUnique();

        return modelBuilder;
    }
}
