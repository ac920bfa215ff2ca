/*
 * Stops payment acceptance when the disks the app uses run short of free space, and resumes it
 * once space returns. A background loop runs a check every 30 seconds, and errors in a check are
 * logged without ending the loop. Each check finds the drives holding the app's base folder, the
 * user profile and the temp folder. The drive with the least free space decides two flags, a
 * warning below 500 MB and an error below 50 MB. An error transition sets or clears the
 * lack-of-disk-space error on the payments receiver and writes an event-log entry, and the stop is
 * deferred for up to five minutes while a payment is being received.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Common.Interfaces.Health;
using Galdelin.Kiosk.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health;

/// <summary>
/// Періодично перевіряє вільне місце на дисках і зупиняє приймання платежів
/// при нестачі вільного місця.
/// </summary>
public class DiskSpaceWatcher : BackgroundService, IDiskSpaceWatcher
{
    /// <summary>
    /// Список дисків, які фактично використовує застосунок (куди вказують шляхи),
    /// з поточним станом доступного місця. Перевизначається при кожній перевірці.
    /// </summary>
    public IReadOnlyList<DiskSpaceInfo> Disks { get; private set; } = Array.Empty<DiskSpaceInfo>();
    /// <summary>
    /// 1,048,576 bytes; both limits are built from it, and warning messages divide byte counts by
    /// it to show whole megabytes.
    /// </summary>
    private const long Mb = 1024 * 1024;
    private readonly ILogger<DiskSpaceWatcher> _logger;
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly IEventLogService _eventLogService;
    /// <summary>
    /// UTC time of the first check that deferred the stop because a payment was being received;
    /// null when no deferral is pending.
    /// </summary>
    private DateTime? _errorPostponedSince;

    public DiskSpaceWatcher(
        ILogger<DiskSpaceWatcher> logger,
        IPaymentsReceiver paymentsReceiver,
        IEventLogService eventLogService)
    {
        _logger = logger;
        _paymentsReceiver = paymentsReceiver;
        _eventLogService = eventLogService;
    }

    public bool HasError { get; private set; }

    public bool HasWarning { get; private set; }
        
    /// <summary>
    /// Запустити роботу;
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // OperationCanceledException is not caught by the filter below, so cancellation
                // during a check ends ExecuteAsync instead of being logged.
                await CheckAsync(stoppingToken);
            }



            catch (Exception e) when (e is not OperationCanceledException)
            {
                _logger.LogError(e, "Помилка під час перевірки вільного місця на диску");
            }

            try
            {
                // Cancellation while waiting is the normal way the loop exits.
                await Task.Delay(CheckInterval, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// 50 × 1,048,576 = 52,428,800 bytes; free space strictly below this sets the error.
    /// </summary>
    public long ErrorLimit => 50 * Mb;

    public long WarningLimit => 500 * Mb;

    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Longest time a stop may wait for a payment in progress, measured from the first deferral and
    /// not from the current check.
    /// </summary>
    private static readonly TimeSpan MaxPostponeWhileReceiving = TimeSpan.FromMinutes(5);

    private async Task CheckAsync(CancellationToken token)
    {
        var watched = GetWatchedDisks();
        // When no watched path maps to a usable drive, Disks and both flags keep their previous
        // values.
        if (watched.Count == 0)
        {
            return;
        }
        Disks = watched;

        // Only the fullest drive matters: with C:\ at 300 MB and D:\ at 2 GB, C:\ is used and the
        // warning flag is set.
        var critical = watched.MinBy(d => d.AvailableFreeSpace)!;
        var freeSpace = critical.AvailableFreeSpace;

        var isWarning = freeSpace < WarningLimit;
        // Logs only on a change of state, so a drive that stays low writes one warning and not one
        // every 30 seconds.
        if (isWarning != HasWarning)
        {
            HasWarning = isWarning;
            if (isWarning)
            {
                _logger.LogWarning(
                    "Мало вільного місця на диску {Disk}: {FreeMb} МБ (поріг попередження {LimitMb} МБ)",
                    critical.Name, freeSpace / Mb, WarningLimit / Mb);
            }
            else
            {
                _logger.LogInformation("Вільного місця на дисках достатньо: мінімум {FreeMb} МБ на {Disk}", freeSpace / Mb, critical.Name);
            }
        }

        // No branch runs while the error is already set and space is still low, so the stop is
        // performed once per episode.
        if (freeSpace < ErrorLimit && !HasError)
        {
            // Якщо зараз приймаємо платіж - відкладаємо зупинку, щоб не втратити його через помилку диска.
            if (_paymentsReceiver.State == Garvifen.BusinessObjects.PR.PrState.Receiving)
            {
                // ??= keeps the first deferral time; with checks every 30 s, the check about 5
                // minutes later finds postponed not below the limit and stops even if the payment
                // is still in progress.
                _errorPostponedSince ??= DateTime.UtcNow;
                var postponed = DateTime.UtcNow - _errorPostponedSince;
                if (postponed < MaxPostponeWhileReceiving)
                {
                    _logger.LogWarning(
                        "Критично мало місця на диску {Disk} ({FreeKb} КБ), чекаємо завершення поточного платежу",
                        critical.Name, freeSpace / 1024);
                    return;
                }
            }

            // Reached at once when no payment is being received, and after the deferral runs out.
            _errorPostponedSince = null;
            HasError = true;
            _logger.LogError(
                "Призупинення роботи через нестачу вільного місця на диску {Disk}: {FreeKb} КБ (мінімум {LimitKb} КБ)",
                critical.Name, freeSpace / 1024, ErrorLimit / 1024);
            _paymentsReceiver.SetErrorType(Garvifen.BusinessObjects.PR.PR_ERROR_TYPE.PR_ERROR_LACK_DISKSPACE, true, true);
            // The event text holds the drive name and the raw free-space count in bytes.
            await _eventLogService.AddToEventLogAsync(
                Data.Enums.EventSource.WEB,
                Data.Enums.EventCode.ERROR_OUT_OF_SPACE,
                $"{critical.Name}: {freeSpace}",
                token);
        }
        else if (freeSpace >= ErrorLimit && HasError)
        {
            HasError = false;
            _logger.LogError(
                "Повернення до роботи після нестачі вільного місця, зараз {FreeKb} КБ на {Disk}",
                freeSpace / 1024, critical.Name);
            _paymentsReceiver.SetErrorType(Garvifen.BusinessObjects.PR.PR_ERROR_TYPE.PR_ERROR_LACK_DISKSPACE, false, true);
            await _eventLogService.AddToEventLogAsync(
                Data.Enums.EventSource.WEB,
                Data.Enums.EventCode.INFO_RETURN_TO_WORK,
                $"{critical.Name}: {freeSpace}",
                token);
        }
        else if (freeSpace >= ErrorLimit)
        {
            // Місця знову достатньо - скидаємо відкладення зупинки.
            _errorPostponedSince = null;
        }
    }

    /// <summary>
    /// Диски, які фактично використовує застосунок: ті, в яких лежать шляхи
    /// (base-папка застосунку, профіль користувача, тимчасова папка).
    /// </summary>
    private static List<DiskSpaceInfo> GetWatchedDisks()
    {
        // Windows drive names and paths compare without case, so "c:\" matches "C:\".
        var comparison = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        // Unready or failing drives are dropped before paths are matched.
        var drives = DriveInfo.GetDrives().Where(IsUsable).ToList();

        string[] paths =
        [
            AppContext.BaseDirectory,
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            Path.GetTempPath()
        ];

        // Each path maps to the matching drive with the longest name, its deepest mount point: a
        // temp folder under /var/tmp picks a /var mount over "/". DistinctBy reports a drive used
        // by several paths once.
        var result = paths
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(Path.GetFullPath)
            .Select(p => drives
                .Where(d => IsUnder(p, d.Name, comparison))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault())
            .Where(d => d is not null)
            .DistinctBy(d => d!.Name)
            .Select(d => new DiskSpaceInfo(d!.Name, d.AvailableFreeSpace, d.TotalSize))
            .ToList();
        return result;
    }

    private static bool IsUnder(string path, string root, StringComparison comparison)
    {
        if (!path.StartsWith(root, comparison))
        {
            return false;
        }

        // Checks the boundary so that root "/home" does not claim "/homework"; a root ending in a
        // separator, such as "C:\" or "/", matches anything it prefixes.
        return path.Length == root.Length ||
               root.EndsWith(Path.DirectorySeparatorChar) ||
               path[root.Length] == Path.DirectorySeparatorChar;
    }

    private static bool IsUsable(DriveInfo drive)
    {
        try
        {
            // Reading TotalSize can throw on some drives; any exception makes the drive count as
            // unusable.
            return drive.IsReady && drive.TotalSize > 0;
        }
        catch
        {
            return false;
        }
    }
}
