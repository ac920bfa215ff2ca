using System.Globalization;
using Galdelin.Kiosk.Data.Model.Services;
using Interfaces.Languages;

namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// The language context the start registers and starts: a language switch, as the language button
/// makes it, loads that language's texts from kiosk.db.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class LanguageContextTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    [Fact]
    public async Task Switching_language_loads_its_texts_from_kiosk_db()
    {
        await using (var context = host.Context())
        {
            context.Translations.AddRange(
                new Translation { LanguageId = 1, TranslationId = 9001, Value = "Сплатити" },
                new Translation { LanguageId = 3, TranslationId = 9001, Value = "[Tag=pay][Text=Pay]" });
            await context.SaveChangesAsync();
        }
        var languages = host.App.Services.GetRequiredService<ILanguageContext>();
        Assert.Same(languages, host.App.Services.GetServices<IHostedService>().OfType<ILanguageContext>().Single());
        Assert.Equal(["uk-UA", "ru-RU", "en-US"], languages.RegisteredCultures.Select(c => c.Name));

        // The languages and the current one are kept per process: a host started before this one
        // registered them over its own kiosk.db, so register them again over this one.
        foreach (CultureInfo culture in languages.RegisteredCultures)
            languages.UnregisterDictionary(culture);
        await languages.StartAsync(default);
        int changes = 0;
        languages.LanguageChanged += (_, _) => changes++;

        Assert.True(languages.ChangeLanguage("en-US"));
        Assert.Equal("Pay", languages.Translate(9001));
        Assert.Equal("pay", languages.Translate(9001, "Tag", null));
        Assert.True(languages.ChangeLanguage("uk-UA"));
        Assert.Equal("Сплатити", languages.Translate(9001));
        Assert.Equal("UID = 9002", languages.Translate(9002));
        Assert.Equal(2, changes);

        // A name that is no culture: the switch fails and the language stays.
        Assert.False(languages.ChangeLanguage("no such language!"));
        Assert.Equal("uk-UA", languages.Culture.Name);
    }
}
