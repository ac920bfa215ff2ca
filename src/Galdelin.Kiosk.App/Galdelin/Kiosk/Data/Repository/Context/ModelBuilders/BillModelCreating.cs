/*
 * Gives bills database-side defaults: TimeStacked is set to SQLite's CURRENT_TIMESTAMP, which is
 * UTC, and Fake and Type start at 0 when an insert leaves them out.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class BillModelCreating
{
	public static ModelBuilder OnBillModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<Bill>()
			.Property(x => x.TimeStacked)
			.HasDefaultValueSql("CURRENT_TIMESTAMP");

		modelBuilder.Entity<Bill>()
			.Property(x => x.Fake)
			.HasDefaultValueSql("0");

		modelBuilder.Entity<Bill>()
			.Property(x => x.Type)
			.HasDefaultValueSql("0");

		return modelBuilder;
	}
}
