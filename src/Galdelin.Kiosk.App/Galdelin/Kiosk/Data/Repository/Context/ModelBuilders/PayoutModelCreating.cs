/*
 * Sets Payout TimeOpened to default to SQLite CURRENT_TIMESTAMP, so a new payout gets the UTC time
 * it was inserted.
 */
using Galdelin.Kiosk.Data.Model.Payouts;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PayoutModelCreating
{
    public static ModelBuilder OnPayoutModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<Payout>()
            .Property(x => x.TimeOpened)
            .HasDefaultValueSql("CURRENT_TIMESTAMP");

        // Both amount columns are stored as SQLite REAL, a floating-point type, instead of the
        // type the provider would choose by default.
        modelBuilder
            .Entity<Payout>()
            .Property(p => p.PayoutAmount)
            .HasColumnType("REAL");

        modelBuilder
            .Entity<Payout>()
            .Property(p => p.DispensedAmount)
            .HasColumnType("REAL");

        return modelBuilder;
    }
}
