/*
 * Sets database defaults for PayoutBillsMoveHistory: Count starts at 0 and MoveTypeId at
 * BillMoveType.Stacker.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payouts;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PayoutBillsMoveHistoryModelCreating
{
    public static ModelBuilder OnPayoutBillsMoveHistoryModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<PayoutBillsMoveHistory>()
            .Property(x => x.Count)
            .HasDefaultValue(0);

        // EF leaves the enum's CLR default out of the insert, so a record saved with that value
        // gets Stacker from the database.
        modelBuilder
            .Entity<PayoutBillsMoveHistory>()
            .Property(x => x.MoveTypeId)
            .HasDefaultValue(BillMoveType.Stacker);

        return modelBuilder;
    }
}
