/*
 * Reads and writes the kiosk's Translation rows, and each method opens its own short-lived context
 * from the injected factory and disposes it before returning, so no tracked state carries over
 * between calls. The two FillLanguageDictionary methods flatten one language's rows into a lookup
 * keyed by translation id, then by part name ("Text", "Tag" or "Content"), then by service id,
 * taking the parts from bracketed markers in the stored value. UpdateAsync replaces all general
 * rows, UpsertNameTranslationsAsync inserts or updates "Name" rows, and
 * DeleteUnusedNameTranslationsAsync removes name rows that no service or button points at.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.Data.Repository.Services;

/// <summary>
/// Has no fields of its own; every query goes through the context factory passed to BaseRepository.
/// </summary>
public class TranslationsRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory), IDBLanguageManager
{
    public async Task<List<Translation>> GetByLanguageIdAsync(int languageId, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        // Rows come back detached, so changing them has no effect unless they are passed to an
        // update method; a language with no rows gives an empty list.
        return await context.Translations.Where(x => x.LanguageId == languageId).AsNoTracking().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Synchronous twin of FillLanguageDictionaryAsync with the same result; rows with a null
    /// ServiceId are filed under service key 0, and when two rows share an id and service key, the
    /// one read last overwrites the other.
    /// </summary>
    public Dictionary<int, Dictionary<string, Dictionary<int, string>>> FillLanguageDictionary(int langId)
    {
        var dict = new Dictionary<int, Dictionary<string, Dictionary<int, string>>>();

        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
        var translations = context.Translations
            .AsNoTracking()
            .Where(t => t.LanguageId == langId) // ← apply filter here
            .OrderBy(t => t.TranslationId)
            .Select(t => new
            {
                t.TranslationId,
                ServiceId = t.ServiceId ?? 0,
                t.Value
            })
            .ToList();

        foreach (var tr in translations)
        {
            int uid = tr.TranslationId;
            int svcId = tr.ServiceId;
            string content = tr.Value;
            string? tag = null;
            string? subContent = null;

            // Extract [Tag], [Content], [Text]
            var tagMatch = Regex.Match(content, @"\[Tag=(?<t>.*?)\]");
            if (tagMatch.Success)
            {
                tag = tagMatch.Groups["t"].Value;
                // All Tag markers are removed before the Content search, though only the first
                // one's value is kept; for "[Tag=btn][Content=img][Text=Hello]" this gives tag
                // "btn", then subContent "img", then text "Hello"; the lazy .*? stops at the first
                // "]", so a value containing "]" is cut short there.
                content = Regex.Replace(content, @"\[Tag=.*?\]", ""); // remove tag from content
            }

            var contentMatch = Regex.Match(content, @"\[Content=(?<c>.*?)\]");
            if (contentMatch.Success)
            {
                subContent = contentMatch.Groups["c"].Value;
                content = Regex.Replace(content, @"\[Content=.*?\]", ""); // remove from content
            }

            var textMatch = Regex.Match(content, @"\[Text=(?<x>.*?)\]");
            // With no Text marker, whatever is left after the marker removal becomes the text, so
            // "Hi [Tag=x]" yields "Hi "; with a marker, any text outside it is dropped.
            string text = textMatch.Success ? textMatch.Groups["x"].Value : content; // fallback

            // Ensure nested dictionary structure
            if (!dict.ContainsKey(uid)) dict[uid] = new Dictionary<string, Dictionary<int, string>>();

            // Main text
            if (!dict[uid].ContainsKey("Text")) dict[uid]["Text"] = new Dictionary<int, string>();
            // Every row gets a Text entry, but Tag and Content entries exist only when their
            // markers were found, so readers must check for those keys.
            dict[uid]["Text"][svcId] = text;

            // Optional tag
            if (tag != null)
            {
                if (!dict[uid].ContainsKey("Tag")) dict[uid]["Tag"] = new Dictionary<int, string>();
                dict[uid]["Tag"][svcId] = tag;
            }

            // Optional content
            if (subContent != null)
            {
                if (!dict[uid].ContainsKey("Content")) dict[uid]["Content"] = new Dictionary<int, string>();
                dict[uid]["Content"][svcId] = subContent;
            }
        }

        return dict;
    }

    /// <summary>
    /// Same parsing and layout as the synchronous version; the token defaults to none, so callers
    /// may leave it out.
    /// </summary>
    public async Task<Dictionary<int, Dictionary<string, Dictionary<int, string>>>> FillLanguageDictionaryAsync(int langId, CancellationToken token = default)
    {
        var dict = new Dictionary<int, Dictionary<string, Dictionary<int, string>>>();

        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);

        var translations = await context.Translations
            .AsNoTracking()
            .Where(t => t.LanguageId == langId)   // filter by language
            .OrderBy(t => t.TranslationId)
            .Select(t => new
            {
                t.TranslationId,
                ServiceId = t.ServiceId ?? 0,
                t.Value
            })
            .ToListAsync(token);

        foreach (var tr in translations)
        {
            int uid = tr.TranslationId;
            int svcId = tr.ServiceId;
            string content = tr.Value;

            string? tag = null;
            string? subContent = null;

            // Extract [Tag], [Content], [Text] from raw value
            var tagMatch = Regex.Match(content, @"\[Tag=(?<t>.*?)\]");
            if (tagMatch.Success)
            {
                tag = tagMatch.Groups["t"].Value;
                content = Regex.Replace(content, @"\[Tag=.*?\]", "");
            }

            var contentMatch = Regex.Match(content, @"\[Content=(?<c>.*?)\]");
            if (contentMatch.Success)
            {
                subContent = contentMatch.Groups["c"].Value;
                content = Regex.Replace(content, @"\[Content=.*?\]", "");
            }

            var textMatch = Regex.Match(content, @"\[Text=(?<x>.*?)\]");
            // The Text marker itself is never removed from content, so only its captured group
            // ends up in the lookup.
            string text = textMatch.Success ? textMatch.Groups["x"].Value : content;

            // Ensure nested dictionary structure
            if (!dict.ContainsKey(uid)) dict[uid] = new Dictionary<string, Dictionary<int, string>>();
            if (!dict[uid].ContainsKey("Text")) dict[uid]["Text"] = new Dictionary<int, string>();
            dict[uid]["Text"][svcId] = text;

            if (tag != null)
            {
                if (!dict[uid].ContainsKey("Tag")) dict[uid]["Tag"] = new Dictionary<int, string>();
                dict[uid]["Tag"][svcId] = tag;
            }

            if (subContent != null)
            {
                if (!dict[uid].ContainsKey("Content")) dict[uid]["Content"] = new Dictionary<int, string>();
                dict[uid]["Content"][svcId] = subContent;
            }
        }

        return dict;
    }


    public async Task UpdateAsync(List<Translation> translations, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // General rows are those with no ServiceId and a SubItem other than "Name"; service-bound
        // rows and name rows survive the replacement.
        List<Translation> remove = await context.Translations.Where(x => x.ServiceId == null && x.SubItem != "Name").ToListAsync(cancellationToken);
        context.Translations.RemoveRange(remove);
        context.Translations.AddRange(translations);

        // Removals and additions go through one SaveChanges call, so by default a failure leaves
        // the old rows in place.
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task UpsertNameTranslationsAsync(IEnumerable<Translation> translations, CancellationToken cancellationToken)
    {
        // Null items are skipped, and for a repeated (language, id) pair only the last item
        // counts: given (1,7,"A") then (1,7,"B"), only "B" is written; incoming SubItem and
        // ServiceId values are ignored.
        var items = translations
            .Where(x => x is not null)
            .GroupBy(x => (x.LanguageId, x.TranslationId))
            .Select(x => x.Last())
            .ToList();

        if (items.Count == 0)
        {
            return;
        }

        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        var uids = items.Select(x => x.TranslationId).Distinct().ToList();

        // Loads name rows for the ids in every language and keeps them tracked, so the value
        // assignments below are saved.
        var existing = await context.Translations
            .Where(x => x.SubItem == "Name" && uids.Contains(x.TranslationId))
            .ToListAsync(cancellationToken);

        foreach (var item in items)
        {
            // The lookup matches on language as well as id, because the loaded rows cover all
            // languages.
            var target = existing.FirstOrDefault(x => x.LanguageId == item.LanguageId && x.TranslationId == item.TranslationId);
            if (target == null)
            {
                // New rows always get SubItem "Name" and no ServiceId.
                context.Translations.Add(new Translation
                {
                    LanguageId = item.LanguageId,
                    TranslationId = item.TranslationId,
                    SubItem = "Name",
                    Value = item.Value
                });
            }
            else
            {
                target.Value = item.Value;
            }
        }

        // All inserts and updates are written in one save.
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task DeleteUnusedNameTranslationsAsync(CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Runs as a single DELETE in the database without loading rows or using the change
        // tracker; name rows that carry a ServiceId are never removed.
        await context.Translations
            .Where(x => x.SubItem == "Name"
                && x.ServiceId == null
                && !context.Services.Any(s => s.NameLanguageId == (int?)x.TranslationId)
                && !context.Buttons.Any(b => b.NameLanguageId == (int?)x.TranslationId))
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<int> GetLanguageIdAsync(string name, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        var language = await context.Languages.AsNoTracking().FirstOrDefaultAsync(x => x.Name == name, cancellationToken);
        // Returns 0 when no language has that name.
        return language?.Id ?? 0;
    }

    public int GetLanguageId(string name)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
        var language = context.Languages.AsNoTracking().FirstOrDefault(x => x.Name == name);
        return language?.Id ?? 0;
    }

    public async Task<int> GetCountAsync(CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        // Counts the same set of rows that UpdateAsync removes and replaces.
        return await context.Translations.Where(x => x.ServiceId == null && x.SubItem != "Name").AsNoTracking().CountAsync(cancellationToken);
    }
}
