/*
 * Makes no change to the model and returns the builder it was given, keeping its place in the
 * setup chain.
 */
using Microsoft.EntityFrameworkCore;



namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PlaylistModelCreating
{
    public static ModelBuilder OnPlaylistModelCreating(this ModelBuilder modelBuilder)
    {
        return modelBuilder;
    }
}
