/*
 * Indexes buttons by Id and by ParentButtonId for queries by parent, and sets database defaults:
 * Activated and ShowWithoutChildren start false, and ParentButtonId and Hash start null, so a
 * button has no parent unless one is given.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ButtonsModelCreating
{
	public static ModelBuilder OnButtonsModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<Button>()
			.HasIndex(x => x.Id);

		modelBuilder.Entity<Button>()
			.HasIndex(x => x.ParentButtonId);

		modelBuilder.Entity<Button>()
			.Property(x => x.Activated)
			.HasDefaultValue(false);

		modelBuilder.Entity<Button>()
			.Property(x => x.ShowWithoutChildren)
			.HasDefaultValue(false);

		modelBuilder.Entity<Button>()
			.Property(x => x.ParentButtonId)
			.HasDefaultValue(null);

		modelBuilder.Entity<Button>()
			.Property(x => x.Hash)
			.HasDefaultValue(null);

		return modelBuilder;
	}
}
