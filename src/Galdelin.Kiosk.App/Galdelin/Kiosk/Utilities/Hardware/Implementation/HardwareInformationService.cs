/*
 * Answers hardware queries by first reading one cached HardwareInfo snapshot and, when a field
 * comes back empty, asking a per-OS probe chosen in the constructor. Every public method awaits
 * EnsureLoaded first, so the first call pays for the full refresh and later calls reuse the cached
 * lists. Library reads go through SafeGet and probe calls through SafeGetAsync, which log
 * exceptions and return a fallback, so a failing source passes control to the next one. String
 * results go to ForceDefaultIfNullOrWhiteSpaceAsync with a fixed placeholder such as "Unknown CPU"
 * as the last choice.
 */
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Hardware.Info;
using Serilog;
using ILogger = Serilog.ILogger;
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.Utilities.Hardware.Implementation;

public class HardwareInformationService : IHardwareInformation
{
    private readonly IHardwareInfo _hardwareInfo;
    private static readonly ILogger Logger = Log.ForContext<HardwareInformationService>();
    /// <summary>
    /// Set only after RefreshAll succeeds, so a failed refresh is attempted again on the next
    /// query.
    /// </summary>
    private bool _isLoaded = false;
    private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Static, so every instance shares the probe chosen by the most recently constructed one; it
    /// stays unassigned when the OS is neither Windows nor Linux.
    /// </summary>
    private static IHardwareInformation _hardwareInformation;
    public HardwareInformationService()
    {
        _hardwareInfo = new HardwareInfo();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            _hardwareInformation = new WindowsHardwareInformation();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            _hardwareInformation = new LinuxHardwareInformation();
        }
    }

    /// <summary>
    /// Runs the blocking RefreshAll on the thread pool; the token can stop the work only before it
    /// starts, not the refresh itself.
    /// </summary>
    private async Task EnsureLoaded(CancellationToken token)
    {
        if (!_isLoaded)
        {
            await _loadLock.WaitAsync(token);
            try
            {
                if (!_isLoaded)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            _hardwareInfo.RefreshAll();
                            _isLoaded = true;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Помилка при RefreshAll()");
                        }
                    }, token);
                }
            }
            finally
            {
                _loadLock.Release();
            }
        }
    }

    public async Task<string> CpuName(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // SafeGet turns an empty CPU list or a throwing getter into null, which sends the lookup
        // on to the platform probe and then to the placeholder.
        string rawName = SafeGet(() => _hardwareInfo.CpuList.FirstOrDefault()?.Name?.Trim());
        var x = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                        () => SafeGetAsync(() => _hardwareInformation.CpuName(token)),
                        async () => "Unknown CPU");
        return x;
    }

    public async Task<string> ProcessorId(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        string rawName = SafeGet(() => _hardwareInfo.CpuList.FirstOrDefault()?.ProcessorId);
        var x = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                        () => SafeGetAsync(() => _hardwareInformation.ProcessorId(token)),
                        async () => "Unknown ID");
        return x;
    }

    public async Task<string> VideoName(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) спочатку пробуємо з Hardware.Info
        string rawName = SafeGet(() => _hardwareInfo.VideoControllerList.FirstOrDefault()?.Name);
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                        () => SafeGetAsync(() => _hardwareInformation.VideoName(token)),
                        async () => "Unknown Video");
        return ret;
    }

    public async Task<ulong?> VideoAdapterRam(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) пробуємо з Hardware.Info
        var fromHI = SafeGet(() => _hardwareInfo.VideoControllerList.FirstOrDefault()?.AdapterRAM);
        // Zero counts as missing, like null; the platform result is returned as it is, so it may
        // still be null.
        if (fromHI is null or 0 or 0ul)
        {
            // 2) Hardware.Info підвів — звертаємось до платформних сервісів
            var fromPlatform = await SafeGetAsync(() => _hardwareInformation.VideoAdapterRam(token));
            return fromPlatform;
        }
        return fromHI;
    }

    public async Task<string> HDDName(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) пробуємо з Hardware.Info
        string rawName = SafeGet(() => _hardwareInfo.DriveList?.FirstOrDefault()?.Model);
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                       () => SafeGetAsync(() => _hardwareInformation.HDDName(token)),
                       async () => "Unknown HDD");
        return ret;
    }

    public async Task<string> HDDSerialNumber(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        string rawName = SafeGet(() => _hardwareInfo.DriveList.FirstOrDefault()?.SerialNumber?.Trim());
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                    () => SafeGetAsync(() => _hardwareInformation.HDDSerialNumber(token)),
                    async () => "N/A");
        return ret;
    }

    public async Task<string> RAMName(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) пробуємо з Hardware.Info
        string rawName = SafeGet(() => _hardwareInfo.MemoryList?.FirstOrDefault()?.Manufacturer);
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                        () => SafeGetAsync(() => _hardwareInformation.RAMName(token)),
                        async () => "Standard RAM");
        return ret;
    }

    public async Task<ulong?> TotalRAM(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) пробуємо з Hardware.Info
        var fromHI = SafeGet(() => _hardwareInfo.MemoryStatus.TotalPhysical);
        // TotalPhysical is a plain number, so SafeGet returns 0 both when the library reports
        // nothing and when reading it throws; either way the platform probe decides.
        if (fromHI == 0)
        {
            // 2) Hardware.Info підвів — звертаємось до платформних сервісів
            var fromPlatform = await SafeGetAsync(() => _hardwareInformation.TotalRAM(token));
            return fromPlatform;
        }
        return fromHI;
    }
    public async Task<string> MotherBoardName(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // Manufacturer and Product are joined with a space, so a board with both fields empty
        // gives " " rather than null.
        var rawName = SafeGet(() => _hardwareInfo.MotherboardList.FirstOrDefault()) is Motherboard mb
            ? $"{mb.Manufacturer} {mb.Product}"
            : null;
        // No platform probe is consulted for the board; only the fixed "Unknown Board" placeholder
        // is supplied.
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync
        (
            async () => "Unknown Board"
        );
        return ret;
    }

    public async Task<string> RAMSerial(CancellationToken token = default)
    {
        await EnsureLoaded(token);
        // 1) пробуємо з Hardware.Info
        var rawName = SafeGet(() => _hardwareInfo.MemoryList?.FirstOrDefault()?.SerialNumber);
        var ret = await rawName.ForceDefaultIfNullOrWhiteSpaceAsync(
                        () => SafeGetAsync(() => _hardwareInformation.RAMSerial(token)),
                        async () => "N/A");
        return ret;
    }

    /// <summary>
    /// Skips the library entirely; if the probe throws, the caller receives default, a tuple whose
    /// Name and Version are both null.
    /// </summary>
    public Task<(string Os, string Version)> OsInfo(CancellationToken token = default)
        => SafeGetAsync(() => _hardwareInformation.OsInfo(token));

    /// <summary>
    /// A thrown exception and a null result both produce fallback; for value types the null check
    /// never matches, so only an exception leads to fallback.
    /// </summary>
    private T SafeGet<T>(Func<T> getter, T fallback = default)
    {
        try
        {
            T result = getter();
            return result == null ? fallback : result;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Помилка при доступі до Hardware.Info");
            return fallback;
        }
    }

    /// <summary>
    /// Awaits the getter inside the try, so a faulted task is logged and replaced by fallback just
    /// like a synchronous throw.
    /// </summary>
    private async Task<T> SafeGetAsync<T>(Func<Task<T>> getter, T fallback = default)
    {
        try
        {
            T? result = await getter();
            return result == null ? fallback : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Error(ex, "Помилка при асинхронному доступі до Hardware.Info");
            return fallback;
        }
    }
}
