/*
 * Defaults ReturnedAt to the current time converted to local time by SQLite, unlike the UTC
 * CURRENT_TIMESTAMP default used for bills.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class BillsReturnHistoryModelCreating
{
	public static ModelBuilder OnBillsReturnHistoryModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<BillsReturnHistory>()
			.Property(x => x.ReturnedAt)
			.HasDefaultValueSql("DATETIME(CURRENT_TIMESTAMP, 'localtime')");

		return modelBuilder;
	}
}
