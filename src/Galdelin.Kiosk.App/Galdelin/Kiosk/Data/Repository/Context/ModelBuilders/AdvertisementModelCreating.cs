/*
 * Links advertisements to their data rows and their services; deleting an advertisement deletes
 * both kinds of rows by cascade, and each ad-service pair is stored once through the composite key
 * PK_AdServices.
 */
using Galdelin.Kiosk.Data.Model.Ad;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class AdvertisementModelCreating
{
	public static ModelBuilder OnAdvertisementModelCreating(this ModelBuilder modelBuilder)
	{
		modelBuilder.Entity<AdvertisementData>()
			.HasOne(x => x.Advertisement)
			.WithMany(a => a.Data)
			.HasForeignKey(x => x.AdId)
			.OnDelete(DeleteBehavior.Cascade);

		modelBuilder.Entity<AdvertisementService>()
			.HasKey(e => new { e.AdId, e.ServiceId })
			.HasName("PK_AdServices");

		modelBuilder.Entity<AdvertisementService>()
			.HasOne(x => x.Advertisement)
			.WithMany(a => a.Services)
			.HasForeignKey(x => x.AdId)
			.OnDelete(DeleteBehavior.Cascade);

		return modelBuilder;
	}
}
