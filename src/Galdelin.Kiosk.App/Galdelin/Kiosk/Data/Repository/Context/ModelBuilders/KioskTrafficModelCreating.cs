/*
 * Makes no change to the model and returns the builder it was given, so it can sit in the setup
 * chain.
 */
using Microsoft.EntityFrameworkCore;



namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class KioskTrafficModelCreating
{
    public static ModelBuilder OnKioskTrafficModelCreating(this ModelBuilder modelBuilder)
    {
        return modelBuilder;
    }
}
