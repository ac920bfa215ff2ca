/*
 * Reads and writes kiosk settings stored as key/value rows in the KioskProperties table, opening a
 * fresh short-lived context from the factory in every method so no tracked state is shared between
 * calls. Enum-keyed overloads turn the key into its name with ToString and delegate to the
 * string-keyed versions, and the enum-keyed updates then clear that key's cached value in the
 * property provider. Single-key updates work as an upsert: a set-based UPDATE runs first, and a
 * row is inserted only when nothing matched. UpdateAsync instead replaces the whole table in one
 * save.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Repository.Kiosks;

/// <summary>
/// The factory is handed to BaseRepository, and every method opens its contexts through the
/// inherited KioskDbContextFactory member.
/// </summary>
public class KioskPropertiesRepository(IKioskDbContextFactory kioskDbContextFactory, ILogger<KioskPropertiesRepository> logger, IKioskPropertyProvider kioskPropertyProvider)
    : BaseRepository(kioskDbContextFactory), IDBKioskProperties
{
    protected readonly ILogger<KioskPropertiesRepository> Logger = logger;
    protected readonly IKioskPropertyProvider _kioskPropertyProvider = kioskPropertyProvider;
    public async Task<int> GetCountAsync(CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.KioskProperties.AsNoTracking().CountAsync(cancellationToken);
    }

    public async Task<string> GetKioskPropertyAsync(KioskPropertyKeys key, CancellationToken cancellationToken)
    {
        return await GetKioskPropertyAsync(key.ToString(), cancellationToken);
    }

    public string GetKioskProperty(KioskPropertyKeys key)
    {
        return GetKioskProperty(key.ToString());
    }

    public async Task<string> GetKioskPropertyAsync(string name, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        KioskProperty property = await context.KioskProperties.AsNoTracking().FirstOrDefaultAsync(x => x.Key == name, cancellationToken);
        // A missing row and a null value both come back as an empty string, so callers cannot tell
        // an absent key from an empty setting.
        return property?.Value ?? string.Empty;
    }

    public string GetKioskProperty(string name)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
        return context.KioskProperties.AsNoTracking().FirstOrDefault(x => x.Key == name)?.Value ?? string.Empty;
    }

    public async Task<bool> CanBeEncashedWithoutCassetteAsync(CancellationToken cancellationToken)
    {
        string valueJson = await GetKioskPropertyAsync(KioskPropertyKeys.CanBeEncashedWithoutCassette, cancellationToken);
        // Only text that bool.TryParse accepts as true gives true, for example "true" or "True". A
        // missing key yields an empty string, which fails to parse and gives false.
        return bool.TryParse(valueJson, out var result) && result;
    }

    public async Task UpdateKioskPropertyAsync(KioskPropertyKeys key, string value, bool setTimeStamp = false, CancellationToken cancellationToken = default)
    {
        await UpdateKioskPropertyAsync(key.ToString(), value, setTimeStamp, cancellationToken);
        // The cache is cleared only after the database write completes, so an exception in the
        // update leaves the cached value untouched.
        _kioskPropertyProvider.ClearCacheValue(key);
    }

    public void UpdateKioskProperty(KioskPropertyKeys key, string value, bool setTimeStamp = false)
    {
        UpdateKioskProperty(key.ToString(), value, setTimeStamp);
        _kioskPropertyProvider.ClearCacheValue(key);
    }

    public async Task UpdateKioskPropertyAsync(string key, string value, bool setTimeStamp = false, CancellationToken cancellationToken = default)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // The same-value check runs only when no timestamp is requested, so a timestamp request
        // always writes, even when the value is unchanged.
        if (!setTimeStamp)
        {
            bool anyColumnChanged = await context.KioskProperties.AnyAsync(x => x.Key == key && x.Value == value, cancellationToken);
            if (anyColumnChanged)
            {
                Logger.LogInformation("Властивість " + key + " не була змінена, так як встановлено таке ж значення.");
                return;
            }
        }

        // A null here means the existing timestamp is kept, because the setter below uses
        // timeStamp ?? p.TimeStamp, which falls back to the row's current column.
        var timeStamp = setTimeStamp ? DateTime.Now : (DateTime?)null;

        // ExecuteUpdateAsync sends one UPDATE straight to the database without change tracking and
        // returns the number of affected rows.
        var updatedCount = await context.KioskProperties
            .Where(x => x.Key == key)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(p => p.Value, value)
                .SetProperty(p => p.TimeStamp, p => timeStamp ?? p.TimeStamp),
                cancellationToken);

        // Zero affected rows means the key has no row yet, so one is inserted with the given
        // timestamp, which is null when setTimeStamp is false. The check and the insert are
        // separate statements.
        if (updatedCount == 0)
        {
            var newProperty = new KioskProperty { Key = key, Value = value, TimeStamp = timeStamp };
            context.KioskProperties.Add(newProperty);
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// This is the synchronous mirror of the async upsert above, and both must be changed together.
    /// </summary>
    public void UpdateKioskProperty(string key, string value, bool setTimeStamp = false)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();

        if (!setTimeStamp)
        {
            bool anyColumnChanged = context.KioskProperties.Any(x => x.Key == key && x.Value == value);
            if (anyColumnChanged)
            {
                Logger.LogInformation("Властивість " + key + " не була змінена, так як встановлено таке ж значення.");
                return;
            }
        }

        var timeStamp = setTimeStamp ? DateTime.Now : (DateTime?)null;

        var updatedCount = context.KioskProperties
            .Where(x => x.Key == key)
            .ExecuteUpdate(setters => setters
                .SetProperty(p => p.Value, value)
                .SetProperty(p => p.TimeStamp, p => timeStamp ?? p.TimeStamp));

        if (updatedCount == 0)
        {
            var newProperty = new KioskProperty { Key = key, Value = value, TimeStamp = timeStamp };
            context.KioskProperties.Add(newProperty);
            context.SaveChanges();
        }
    }

    /// <summary>
    /// All existing rows are loaded and removed, then the new ones are added, and a single
    /// SaveChangesAsync commits both steps. An empty dictionary clears the table. TimeStamp is not
    /// set on the new rows, and the cache is not cleared.
    /// </summary>
    public async Task UpdateAsync(IDictionary<string, string> properties, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        var dbSet = context.KioskProperties;
        var dbProperties = await context.KioskProperties.ToListAsync(cancellationToken);
        dbSet.RemoveRange(dbProperties);
        List<KioskProperty> kioskProperties = properties.Select(x =>
        {
            return new KioskProperty
            {
                Key = x.Key,
                Value = x.Value
            };
        }).ToList();
        context.KioskProperties.AddRange(kioskProperties);
        await context.SaveChangesAsync(cancellationToken);
    }
    /// <summary>
    /// Отримати інкасатора (Collector) Photon або Thales
    /// </summary>
    public async Task<Collector> GetKioskCollectorAsync(CancellationToken cancellationToken)
    {
        string encashmentor = await GetKioskPropertyAsync("Encashmentor", cancellationToken);
        // A missing or non-integer value falls back to Collector.Thales. Any integer is cast
        // directly, so "1" becomes (Collector)1.
        return int.TryParse(encashmentor, out int result) ? (Collector)result : Collector.Thales;
    }

    public async Task<bool> ContainsKeyAsync(string key, CancellationToken cancellationToken)
    {
        string value = await GetKioskPropertyAsync(key, cancellationToken);
        // A key whose stored value is empty counts as absent, the same as a missing row.
        return !string.IsNullOrEmpty(value);
    }
    public async Task UpdateKioskPropertyTimeStampAsync(string key, DateTime? timeStamp = null, CancellationToken cancellationToken = default)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // A null timeStamp becomes local DateTime.Now. If no row has this key, nothing is written
        // and no row is inserted.
        await context.KioskProperties.Where(x => x.Key == key).ExecuteUpdateAsync(setters => setters.SetProperty(p => p.TimeStamp, timeStamp ?? DateTime.Now), cancellationToken);
    }
    public Task UpdateKioskPropertyTimeStampAsync(KioskPropertyKeys key, DateTime? timeStamp = null, CancellationToken cancellationToken = default)
    {
        // Unlike the enum-keyed value updates, this overload does not clear the provider's cached
        // value.
        return UpdateKioskPropertyTimeStampAsync(key.ToString(), timeStamp, cancellationToken);
    }
}
