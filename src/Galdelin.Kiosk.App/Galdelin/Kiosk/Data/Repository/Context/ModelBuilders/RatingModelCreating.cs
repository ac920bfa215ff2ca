/*
 * Makes no change to the model and returns the builder unchanged, so it can be chained like the
 * others.
 */
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class RatingModelCreating
{
    public static ModelBuilder OnRatingModelCreating(this ModelBuilder modelBuilder)
    {
        return modelBuilder;
    }
}
