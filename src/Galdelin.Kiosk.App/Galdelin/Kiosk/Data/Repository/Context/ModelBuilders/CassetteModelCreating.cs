/*
 * Defaults a cassette's OpenDate to SQLite's UTC CURRENT_TIMESTAMP and enforces a unique
 * ExternalId, so two cassettes with the same external id cannot be stored.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class CassetteModelCreating
{
	public static ModelBuilder OnCassetteModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<Cassette>()
			.Property(x => x.OpenDate)
			.HasDefaultValueSql("CURRENT_TIMESTAMP");

		modelBuilder.Entity<Cassette>()
			.HasIndex(x => x.ExternalId)
			.IsUnique(true);

		return modelBuilder;
	}
}
