/*
 * Puts a unique index on Key in the blacklist dictionary, so inserting a second row with the same
 * key fails in the database.
 */
using Galdelin.Kiosk.Data.Model.Details;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class BlacklistDetailsDictionaryModelCreating
{
	public static ModelBuilder OnBlacklistDetailsDictionaryModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<BlacklistDetailsDictionary>()
			.HasIndex(x => x.Key)
			.IsUnique(true);

		return modelBuilder;
	}
}
