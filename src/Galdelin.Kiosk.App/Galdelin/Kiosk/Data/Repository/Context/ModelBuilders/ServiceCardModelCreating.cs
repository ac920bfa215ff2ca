/*
 * Stores ServiceCardSecret Value as VARCHAR through EncryptedStringConverter, which converts the
 * value when it is written to the column and converts it back when it is read.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServiceCardModelCreating
{
    public static ModelBuilder OnServiceCardModelCreating(this ModelBuilder modelBuilder)
    {
        // Configure the ServiceCardSecret Value property with encryption converter
        modelBuilder
            .Entity<ServiceCardSecret>()
            .Property(x => x.Value)
            .HasConversion(new EncryptedStringConverter())
            .HasColumnType("VARCHAR");

        // The conversion is part of the model, so every context built from it reads and writes
        // Value through the converter.
        return modelBuilder;
    }
}
