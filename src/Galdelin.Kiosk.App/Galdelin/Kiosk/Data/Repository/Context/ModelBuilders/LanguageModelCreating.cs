/*
 * Seeds the Language table with three fixed rows through HasData, so migrations insert them and
 * keep them in step with this list.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class LanguageModelCreating
{
    public static ModelBuilder OnLanguageModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Language>().HasData(SeedLanguages());
        return modelBuilder;
    }

    /// <summary>
    /// The Ids are fixed at 1 to 3, and changing an Id or a Name here makes the next migration
    /// update the seeded rows.
    /// </summary>
    public static List<Language> SeedLanguages()
    {
        return new()
        {
            new Language { Id = 1, Name = "Ukrainian" },
            new Language { Id = 2, Name = "Russian" },
            new Language { Id = 3, Name = "English" }
        };
    }
}
