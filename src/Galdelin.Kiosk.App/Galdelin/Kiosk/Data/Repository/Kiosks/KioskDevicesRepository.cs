/*
 * Stores the terminal's device history as rows in a KioskDevices table. Each row is a snapshot of
 * one device type's model, serial, description and extra parameters, with UTC timestamps. The add
 * methods read the latest row of a type and insert a new row only when the reported device differs
 * or was marked removed; otherwise they refresh ExtraParams in place. A row whose SendDate is null
 * is pending: readers return pending rows oldest first and the marking methods stamp SendDate,
 * while removal or an ExtraParams change clears SendDate so the row is reported again. Most
 * operations come in matching sync and async forms.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;

namespace Galdelin.Kiosk.Data.Repository.Kiosks;

/// <summary>
/// Each method opens its own context from the factory held by BaseRepository and disposes it on
/// return, unless a caller context is handed on. Bulk changes go straight to the database through
/// ExecuteUpdate or ExecuteDelete, so no entities are loaded, tracked or saved for them.
/// </summary>
public class KioskDevicesRepository : BaseRepository, IDBKioskDeviceManager
{

    public KioskDevicesRepository(IKioskDbContextFactory kioskDbContextFactory)
        : base(kioskDbContextFactory)
    {
    }

    /// <summary>
    /// Returns the oldest row still waiting to be reported (lowest Id with a null SendDate), or
    /// null once everything has been sent. Rows are read without change tracking because nothing is
    /// saved back.
    /// </summary>
    public KioskDevice GetKioskDevice()
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        return context.KioskDevices
            .AsNoTracking()
            .Where(x => x.SendDate == null)
            .OrderBy(x => x.Id)
            .FirstOrDefault();
    }
    public async Task<KioskDevice?> GetKioskDeviceAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        return await context.KioskDevices
            .AsNoTracking()
            .Where(x => x.SendDate == null)
            .OrderBy(x => x.Id)
            .FirstOrDefaultAsync(token);
    }

    /// <summary>
    /// Inserts a row only when the newest row of this type, chosen by TimeOccured rather than by
    /// Id, differs in model, serial or description; a change in extraParams alone writes nothing.
    /// For example, if the latest row has Model "M1" and Serial "S1", a call with Serial "S2"
    /// inserts, and a repeat call with "S1" does not.
    /// </summary>
    public async Task AddAsync(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, string? extraParams = null, CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        var last = await context.KioskDevices
            .AsNoTracking()
            .Where(x => x.Type == deviceType)
            .OrderByDescending(x => x.TimeOccured)
            .FirstOrDefaultAsync(cancellationToken);

        if (last is null || last.Model != deviceModel || last.Serial != deviceSerial || last.Description != deviceDescription)
        {
            // Hands the context opened above on to the insert.
            await InsertDeviceAsync(deviceType, deviceModel, deviceSerial, deviceDescription, extraParams, cancellationToken, context);
        }
    }

    /// <summary>
    /// Writes one new row stamped with the current UTC time in TimeOccured. SendDate is left unset,
    /// so the row becomes pending for reporting. The work runs through WithContextAsync together
    /// with the optional caller context.
    /// </summary>
    public async Task InsertDeviceAsync(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, string? extraParams = null, CancellationToken token = default, KioskDbContext? context = null)
    {
        await WithContextAsync(async ctx =>
        {
            var device = new KioskDevice
            {
                Type = deviceType,
                Model = deviceModel,
                Serial = deviceSerial,
                Description = deviceDescription,
                TimeOccured = DateTime.UtcNow,
                ExtraParams = extraParams
            };
            ctx.KioskDevices.Add(device);
            await ctx.SaveChangesAsync(token);
        }, context, token);
    }

    /// <summary>
    /// Sync counterpart of InsertDeviceAsync: same row contents, saved with SaveChanges.
    /// </summary>
    public void InsertDevice(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, string? extraParams = null, KioskDbContext? context = null)
    {
        WithContext(ctx =>
        {
            var device = new KioskDevice
            {
                Type = deviceType,
                Model = deviceModel,
                Serial = deviceSerial,
                Description = deviceDescription,
                TimeOccured = DateTime.UtcNow,
                ExtraParams = extraParams
            };

            ctx.KioskDevices.Add(device);
            ctx.SaveChanges();
        }, context);
    }

    /// <summary>
    /// Checks if a state with type, model, serial and description already exists
    /// and if not, it adds a new one. Returns True if the device has been added and False, otherwise.
    /// </summary>
    public async Task<bool> AddToKioskDevicesAsync(DeviceType deviceType
                                                 , string? deviceModel
                                                 , string? deviceSerial
                                                 , string? deviceDescription
                                                 , bool checkLastNonEmptySerialNumber = false
                                                 , string? extraParams = null
                                                 , CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Nulls become empty strings, so the equality checks below compare string with string and
        // the row inserted from here holds empty strings instead of nulls.
        deviceModel ??= string.Empty;
        deviceSerial ??= string.Empty;
        deviceDescription ??= string.Empty;

        var devices = context.KioskDevices
            .AsNoTracking()
            .Where(d => d.Type == deviceType);

        // With the flag set, rows whose serial is null or empty are skipped, so the comparison is
        // made against the last device that reported a serial number.
        if (checkLastNonEmptySerialNumber)
            devices = devices.Where(d => !String.IsNullOrEmpty(d.Serial));

        // The latest row is taken by Id, which is the insertion order, unlike AddAsync, which
        // orders by TimeOccured.
        var lastDevice = await devices
            .OrderByDescending(d => d.Id)
            .FirstOrDefaultAsync(cancellationToken);

        var existsOnly =
            lastDevice != null
            && lastDevice.Model == deviceModel
            && lastDevice.Serial == deviceSerial;

        var fullMatch =
            existsOnly
            && lastDevice!.Description == deviceDescription;

        // A row is inserted when there is no earlier row, when model, serial or description
        // differ, or when the last row carries TimeRemoved and the flag is off. With the flag on,
        // a removed but otherwise equal row is left as it is.
        bool isAdded =
            !(existsOnly
            && lastDevice!.Model == deviceModel
            && lastDevice.Serial == deviceSerial
            && lastDevice.Description == deviceDescription
            && (!(lastDevice?.TimeRemoved.HasValue ?? false) || checkLastNonEmptySerialNumber));

        if (isAdded)
        {
            await InsertDeviceAsync(deviceType,
                                    deviceModel,
                                    deviceSerial,
                                    deviceDescription,
                                    extraParams,
                                    cancellationToken,
                                    context);
        }
        else if (lastDevice!.ExtraParams != extraParams)
        {
            // The device matches the last row, so only a change in ExtraParams is written;
            // UpdateExtraParamsAsync also clears SendDate so that row is reported again.
            await UpdateExtraParamsAsync(lastDevice.Id, extraParams, cancellationToken, context);
        }

        // True only for an insert caused by a changed model, serial or description. Example: the
        // last row is M1/S1/D1 with TimeRemoved set and the flag is off; a fresh M1/S1/D1 row is
        // inserted, but the method returns false because fullMatch is true.
        return isAdded && !fullMatch;
    }

    /// <summary>
    /// Checks if a state with type, model, serial and description already exists
    /// and if not, it adds a new one. Returns True if the device has been added and False, otherwise.
    /// </summary>
    public bool AddToKioskDevices(DeviceType deviceType
                                , string? deviceModel
                                , string? deviceSerial
                                , string? deviceDescription
                                , bool checkLastNonEmptySerialNumber = false
                                , string? extraParams = null)
    {
        // Same decision rules as the async form above; here the nulls are replaced before the
        // context is opened.
        deviceModel ??= string.Empty;
        deviceSerial ??= string.Empty;
        deviceDescription ??= string.Empty;

        using var context = KioskDbContextFactory.CreateDbContext();

        var devices = context.KioskDevices
            .AsNoTracking()
            .Where(d => d.Type == deviceType);

        if (checkLastNonEmptySerialNumber)
            devices = devices.Where(d => !String.IsNullOrEmpty(d.Serial));

        var lastDevice = devices
            .OrderByDescending(d => d.Id)
            .FirstOrDefault();

        var existsOnly =
            lastDevice != null
            && lastDevice.Model == deviceModel
            && lastDevice.Serial == deviceSerial;

        var fullMatch =
            existsOnly
            && lastDevice!.Description == deviceDescription;

        bool isAdded =
            !(existsOnly
            && lastDevice!.Model == deviceModel
            && lastDevice.Serial == deviceSerial
            && lastDevice.Description == deviceDescription
            && (!(lastDevice?.TimeRemoved.HasValue ?? false) || checkLastNonEmptySerialNumber));

        if (isAdded)
        {
            InsertDevice(deviceType,
                         deviceModel,
                         deviceSerial,
                         deviceDescription,
                         extraParams,
                         context);
        }
        else if (lastDevice!.ExtraParams != extraParams)
        {
            UpdateExtraParams(lastDevice.Id, extraParams, context);
        }

        return isAdded && !fullMatch;
    }

    /// <summary>
    /// Checks if a state with type, model, serial and description already exists
    /// and if not, it adds a new one. Returns True if the device has been added and False, otherwise.
    /// </summary>
    public async Task<(bool isAdded, int id)> AddToKioskDevicesAsync(DeviceType deviceType
                                                 , string? deviceModel
                                                 , string? deviceSerial
                                                 , string? deviceDescription
                                                 , bool checkLastNonEmptySerialNumber = false
                                                 , string? extraParams = null
                                                 , CancellationToken token = default
                                                 , params DeviceType[] filterType)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        deviceModel ??= string.Empty;
        deviceSerial ??= string.Empty;
        deviceDescription ??= string.Empty;

        // Unlike the other overloads, the query is already narrowed to rows with the same type,
        // model and serial. The newest such row can therefore differ from the reported device only
        // in description, removal time or ExtraParams.
        var devices = context.KioskDevices
            .AsNoTracking()
            .Where(d => d.Type == deviceType && d.Model == deviceModel && d.Serial == deviceSerial);

        if (checkLastNonEmptySerialNumber)
            devices = devices.Where(d => !String.IsNullOrEmpty(d.Serial));

        var lastDevice = await devices
            .OrderByDescending(d => d.Id)
            .FirstOrDefaultAsync(token);

        var existsOnly =
            lastDevice != null
            && lastDevice.Model == deviceModel
            && lastDevice.Serial == deviceSerial;

        var fullMatch =
            existsOnly
            && lastDevice.Description == deviceDescription;

        var exists =
            existsOnly
            && lastDevice.Model == deviceModel
            && lastDevice.Serial == deviceSerial
            && lastDevice.Description == deviceDescription
            && (!lastDevice?.TimeRemoved.HasValue ?? false || checkLastNonEmptySerialNumber);

        // When no matching row is found, a new row is inserted; otherwise only a changed
        // ExtraParams is written back, which also clears SendDate.
        if (!exists)
        {
            await InsertDeviceAsync(deviceType,
                                    deviceModel,
                                    deviceSerial,
                                    deviceDescription,
                                    extraParams,
                                    token,
                                    context);
        }
        else if (lastDevice!.ExtraParams != extraParams)
        {
            await UpdateExtraParamsAsync(lastDevice.Id, extraParams, token, context);
        }

        // The id of the last matching row; a device seen for the first time had none (0).
        return (exists && !fullMatch, lastDevice?.Id ?? 0);
    }

    /// <summary>
    /// Returns the first row ever recorded with this type and exact serial (lowest Id), not the
    /// latest one, or null when none matches.
    /// </summary>
    public KioskDevice? GetKioskDevicesBySerial(DeviceType kioskDev, string serial)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        return context.KioskDevices
            .AsNoTracking()
            .Where(x => x.Type == kioskDev && x.Serial == serial)
            .OrderBy(x => x.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// Async form with the same lowest-Id choice.
    /// </summary>
    public async Task<KioskDevice?> GetKioskDevicesBySerialAsync(DeviceType kioskDev, string serial, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        return await context.KioskDevices
            .AsNoTracking()
            .Where(x => x.Type == kioskDev && x.Serial == serial)
            .OrderBy(x => x.Id)
            .FirstOrDefaultAsync(token);
    }

    /// <summary>
    /// Returns the serial of the newest row of this type by Id, or an empty string when there is
    /// none. Example: Id 1 has "S1" and Id 2 has "". With the flag off the result is "", and with
    /// it on the empty serial is skipped and "S1" is returned.
    /// </summary>
    public string GetLastSerial(DeviceType deviceType, bool getLastNonEmptySerialNumber = false)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        var query = context.KioskDevices.Where(d => d.Type == deviceType);

        if (getLastNonEmptySerialNumber)
            query = query.Where(d => !String.IsNullOrEmpty(d.Serial));

        return query
            .OrderByDescending(d => d.Id)
            .Select(d => d.Serial)
            .FirstOrDefault()
            ?? string.Empty;
    }

    /// <summary>
    /// Async form; the ?? fallback still turns an empty table into an empty string.
    /// </summary>
    public async Task<string> GetLastSerialAsync(DeviceType deviceType
                                               , bool getLastNonEmptySerialNumber = false
                                               , CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        var query = context.KioskDevices.Where(d => d.Type == deviceType);

        if (getLastNonEmptySerialNumber)
            query = query.Where(d => !String.IsNullOrEmpty(d.Serial));

        return await query
            .OrderByDescending(d => d.Id)
            .Select(d => d.Serial)
            .FirstOrDefaultAsync(token)
            ?? string.Empty;
    }

    /// <summary>
    /// Loads every pending row into memory at once, in Id order.
    /// </summary>
    public async Task<List<KioskDevice>> GetReadyToSendAsync(CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.KioskDevices
            .AsNoTracking()
            .Where(x => x.SendDate == null)
            .OrderBy(x => x.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Runs as a single UPDATE. Rows that already carry a SendDate keep their original time, Ids
    /// not found are ignored, and an empty array changes nothing.
    /// </summary>
    public async Task MarkAsSendAsync(int[] ids, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        await context.KioskDevices
            .Where(x => ids.Contains(x.Id) && x.SendDate == null)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(x => x.SendDate, DateTime.UtcNow), cancellationToken);
    }

    /// <summary>
    /// Unlike MarkAsSendAsync, this overwrites SendDate even when the row was already sent.
    /// </summary>
    public void MarkKioskDeviceAsSent(int kioskDeviceId)
    {
        using var context = KioskDbContextFactory.CreateDbContext();

        context.KioskDevices
            .Where(x => x.Id == kioskDeviceId)
            .ExecuteUpdate(setters => setters
                .SetProperty(p => p.SendDate, DateTime.UtcNow));
    }

    /// <summary>
    /// Marks only the newest row of this type that was sent and has no removal time. It stamps
    /// TimeRemoved and clears SendDate so the removal is reported in turn. Unsent rows are never
    /// touched, and when nothing matches nothing changes.
    /// </summary>
    public void SetTimeRemove(DeviceType deviceType)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        context.KioskDevices
            .OrderByDescending(d => d.Id)
            .Where(d => d.Type == deviceType && d.SendDate != null && d.TimeRemoved == null)
            .Take(1)
            .ExecuteUpdate(setters => setters
                .SetProperty(d => d.TimeRemoved, DateTime.UtcNow)
                .SetProperty(d => d.SendDate, (DateTime?)null));
    }

    /// <summary>
    /// Async form with the same single-row selection.
    /// </summary>
    public async Task SetTimeRemoveAsync(DeviceType deviceType, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        await context.KioskDevices
            .OrderByDescending(d => d.Id)
            .Where(d => d.Type == deviceType && d.SendDate != null && d.TimeRemoved == null)
            .Take(1)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(d => d.TimeRemoved, DateTime.UtcNow)
                .SetProperty(d => d.SendDate, (DateTime?)null), token);
    }

    /// <summary>
    /// Both the Id and the serial must match, so an Id paired with a different serial updates
    /// nothing. Clearing TimeRemoved marks the device as present again. SendDate is left as it was,
    /// so this call does not queue a report by itself.
    /// </summary>
    public void UpdateLastInteractionTime(int kioskDevId, string serial)
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        context.KioskDevices
            .Where(d => d.Id == kioskDevId && d.Serial == serial)
            .ExecuteUpdate(setters => setters
                .SetProperty(d => d.LastInteractionTime, DateTime.UtcNow)
                .SetProperty(d => d.TimeRemoved, (DateTime?)null));
    }

    /// <summary>
    /// Async form with the same Id-and-serial match.
    /// </summary>
    public async Task UpdateLastInteractionTimeAsync(int kioskDevId, string serial, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        await context.KioskDevices
            .Where(d => d.Id == kioskDevId && d.Serial == serial)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(d => d.LastInteractionTime, DateTime.UtcNow)
                .SetProperty(d => d.TimeRemoved, (DateTime?)null), token);
    }

    /// <summary>
    /// Applies to every row that was sent and has no removal time, stamping LastInteractionTime
    /// with the current UTC time in one bulk UPDATE.
    /// </summary>
    public void MarkAllAsRemoved()
    {
        using var context = KioskDbContextFactory.CreateDbContext();
        context.KioskDevices
            .Where(d => d.TimeRemoved == null && d.SendDate != null)
            .ExecuteUpdate(setters => setters
                .SetProperty(d => d.LastInteractionTime, DateTime.UtcNow)
                .SetProperty(d => d.TimeRemoved, (DateTime?)null));
    }

    /// <summary>
    /// Covers the same rows as MarkAllAsRemoved, filtered by SendDate and TimeRemoved alone.
    /// </summary>
    public async Task MarkAllAsRemovedAsync(int kioskDevId, string serial, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        await context.KioskDevices
            .Where(d => d.TimeRemoved == null && d.SendDate != null)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(d => d.LastInteractionTime, DateTime.UtcNow)
                .SetProperty(d => d.TimeRemoved, (DateTime?)null), token);
    }

    /// <summary>
    /// Writes ExtraParams directly in the database and clears SendDate, so the changed row becomes
    /// pending again. A missing Id updates nothing.
    /// </summary>
    public void UpdateExtraParams(int kioskDeviceId, string extraParams, KioskDbContext? context = null)
    {
        WithContext(ctx => ctx.KioskDevices
            .Where(x => x.Id == kioskDeviceId)
            .ExecuteUpdate(setters => setters
                .SetProperty(p => p.ExtraParams, extraParams)
                .SetProperty(p => p.SendDate, (DateTime?)null)),
            context);
    }

    /// <summary>
    /// Async form; the optional caller context is passed through WithContextAsync.
    /// </summary>
    public async Task UpdateExtraParamsAsync(int kioskDeviceId, string extraParams, CancellationToken token = default, KioskDbContext? context = null)
    {
        await WithContextAsync(async ctx => await ctx.KioskDevices
            .Where(x => x.Id == kioskDeviceId)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(p => p.ExtraParams, extraParams)
                .SetProperty(p => p.SendDate, (DateTime?)null), token),
            context,
            token);
    }

    /// <summary>
    /// Removes every row, whether pending or sent, in one DELETE without loading them.
    /// </summary>
    public async Task DeleteAllKioskDevicesAsync(CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        await context.KioskDevices
            .ExecuteDeleteAsync(cancellationToken);
    }
}
