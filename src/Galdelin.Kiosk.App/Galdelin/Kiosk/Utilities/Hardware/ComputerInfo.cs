/*
 * Collects processor, memory, graphics, drive and mainboard readings into an array of HardwareData
 * records, each carrying named sensor values. Callers go through GetCurrentDataAsync, which lets
 * only one collection run at a time and, on timeout, cancellation or failure, hands back the last
 * array produced instead. Each collection refreshes processor, memory and graphics data, but
 * refreshes drive and mainboard data only once an hour, so between those refreshes their entries
 * repeat what was last loaded. GetRamInfo reads memory on its own, without the semaphore or the
 * cache.
 */
using Hardware.Info;
using Garvifen.BusinessObjects.HardwareInfo;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Threading;
using System.Threading.Tasks;
using HardwareInfo = Hardware.Info.HardwareInfo;

namespace Galdelin.Kiosk.Utilities.Hardware
{
    public class ComputerInfo
    {
        /// <summary>
        /// A single Hardware.Info instance whose lists are refreshed in place and then read back by
        /// ComputeHardwareData, so drive and mainboard lists persist between hourly refreshes.
        /// </summary>
        private readonly IHardwareInfo _hardwareInfo;
        /// <summary>
        /// A semaphore with one slot serializes collections, and the same object also serves as the
        /// monitor for reading and writing _lastSlowUpdate.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);
        /// <summary>
        /// Starting at MinValue makes the very first collection always count as due for a drive and
        /// mainboard refresh.
        /// </summary>
        private DateTime _lastSlowUpdate = DateTime.MinValue;
        private readonly TimeSpan _slowUpdateInterval = TimeSpan.FromMinutes(60);
        /// <summary>
        /// Stays empty until the first collection succeeds, so a timeout or error before then
        /// yields an empty array; after that it holds the last full result.
        /// </summary>
        private HardwareData[] _cachedData = [];
        private static readonly ILogger Logger = Log.ForContext<ComputerInfo>();

        public ComputerInfo()
        {
            _hardwareInfo = new HardwareInfo();
        }

        /// <summary>
        /// Синхронний метод для обратної сумісності (якщо деінде використовується).
        /// </summary>
        public HardwareData[] CurrentData => GetCurrentDataAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();

        /// <summary>
        /// Асинхронний метод отримання даних з таймаутом.
        /// </summary>
        /// <param name="timeout">Максимальний час очікування</param>
        /// <param name="cancellationToken">Токен для зовнішнього скасування</param>
        public async Task<HardwareData[]> GetCurrentDataAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            // The linked source cancels when either the caller's token fires or the timeout
            // elapses, and this one token then governs both the semaphore wait and the collection.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);

            try
            {
                // Чекаємо лок асинхронно, з таймаутом
                await _lock.WaitAsync(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Якщо лок зайнятий і ми не дочекалися - повертаємо кеш
                Logger.Warning("Таймаут очікування доступу до локу або скасування, повертаємо кешовані дані.");
                // This return happens before the try/finally below, so the semaphore is released
                // only when it was actually acquired.
                return _cachedData;
            }

            // ComputeHardwareData checks the token only before and after the refresh step, so a
            // timeout that hits during a refresh surfaces only once that refresh returns.
            try
            {
                // Виконуємо "важку" роботу в окремому потоці (Task.Run), 
                // щоб не блокувати потік, з якого викликали (наприклад GUI).
                return await Task.Run(() => ComputeHardwareData(cts.Token), cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Таймаут отримання даних або скасування, повертаємо останні кешовані дані.");
                return _cachedData;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and swallowed, so callers never see a failure,
                // only the previous or empty array.
                Logger.Error(ex, "Помилка отримання даних");
                return _cachedData;
            }
            finally
            {
                // Runs for every outcome after a successful wait, so a failed collection does not
                // leave later callers waiting until their own timeout.
                _lock.Release();
            }
        }

        private HardwareData[] ComputeHardwareData(CancellationToken cancellationToken)
        {
            // Перевірка, чи треба оновлювати повільні дані (диски, мат. плата)
            bool shouldUpdateSlowData;
            // Stops before any refresh if the timeout already elapsed while the task was queued.
            cancellationToken.ThrowIfCancellationRequested();

            lock (_lock)
            {
                // With the 60-minute interval, this is false 59 minutes after the last slow
                // refresh and true 61 minutes after it.
                shouldUpdateSlowData = (DateTime.UtcNow - _lastSlowUpdate) > _slowUpdateInterval;
            }

            // Паралельне оновлення даних для зменшення часу очікування
            Parallel.Invoke(
                () => _hardwareInfo.RefreshCPUList(true,500, true),
                () => _hardwareInfo.RefreshMemoryStatus(),
                () => _hardwareInfo.RefreshVideoControllerList(),
                () =>
                {
                    // When the refresh is not due, DriveList and MotherboardList keep their
                    // earlier contents, and the loops below still report them.
                    if (shouldUpdateSlowData)
                    {
                        _hardwareInfo.RefreshDriveList();
                        _hardwareInfo.RefreshMotherboardList();
                        lock (_lock)
                        {
                            // The time is stamped only after both slow refreshes return, so a
                            // failure in either leaves the next collection still due.
                            _lastSlowUpdate = DateTime.UtcNow;
                        }
                    }
                }
            );

            // A timeout that elapsed during the refreshes is thrown here, before any result is
            // built or cached.
            cancellationToken.ThrowIfCancellationRequested();

            var resultList = new System.Collections.Generic.List<HardwareData>();

            // --- CPU ---
            foreach (var cpu in _hardwareInfo.CpuList)
            {
                resultList.Add(new HardwareData
                {
                    Name = cpu.Name.Trim(),
                    HardwareType = HardwareType.CPU,
                    Sensors = [
                        new() { Name = "Cores", Value = cpu.NumberOfCores, SensorType = SensorType.Throughput },
                        new() { Name = "Threads", Value = cpu.NumberOfLogicalProcessors, SensorType = SensorType.Throughput },
                        new() { Name = "L3 Cache (Bytes)", Value = cpu.L3CacheSize, SensorType = SensorType.Throughput },
                        new() { Name = "Load", Value = cpu.PercentProcessorTime, SensorType = SensorType.Load }
                    ]
                });
            }

            // --- Memory ---
            var memory = _hardwareInfo.MemoryStatus;
            // Byte counts are truncated to whole megabytes by integer division, so 8589934592
            // bytes gives 8192. The percentage uses the exact byte counts: 8192 MB total with 2048
            // MB available gives 75.
            resultList.Add(new HardwareData
            {
                Name = "Physical Memory",
                HardwareType = HardwareType.RAM,
                Sensors = [
                    new() { Name = "Total (MB)", Value = memory.TotalPhysical / 1024 / 1024, SensorType = SensorType.Throughput },
                    new() { Name = "Available (MB)", Value = memory.AvailablePhysical / 1024 / 1024, SensorType = SensorType.Throughput },
                    new() { Name = "Used (%)", Value = (1f - ((float)memory.AvailablePhysical / memory.TotalPhysical)) * 100, SensorType = SensorType.Load }
                ]
            });

            // --- GPU ---
            foreach (var gpu in _hardwareInfo.VideoControllerList)
            {
                // Any manufacturer string that does not contain NVIDIA, in any letter case, is
                // labelled GpuAti.
                resultList.Add(new HardwareData
                {
                    Name = gpu.Name,
                    HardwareType = gpu.Manufacturer.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
                        ? HardwareType.GpuNvidia
                        : HardwareType.GpuAti,
                    Sensors = [
                        new() { Name = "Memory (MB)", Value = gpu.AdapterRAM / 1024 / 1024, SensorType = SensorType.Throughput }
                    ]
                });
            }

            // --- HDD / SSD ---
            foreach (var drive in _hardwareInfo.DriveList)
            {
                // The size in bytes is truncated to whole gigabytes of 1024^3, so 256060514304
                // bytes gives 238.
                resultList.Add(new HardwareData
                {
                    Name = $"{drive.Model} ({drive.Name})",
                    HardwareType = HardwareType.HDD,
                    Sensors = [
                        new() { Name = "Size (GB)", Value = drive.Size / 1024 / 1024 / 1024, SensorType = SensorType.Throughput }
                    ]
                });
            }

            // --- Motherboard ---
            foreach (var mb in _hardwareInfo.MotherboardList)
            {
                // Mainboards are reported by manufacturer and product name only, with an empty
                // sensor list.
                resultList.Add(new HardwareData
                {
                    Name = $"{mb.Manufacturer} {mb.Product}",
                    HardwareType = HardwareType.Mainboard,
                    Sensors = []
                });
            }

            // Replaces the cache with a new array and returns that same array, so this caller and
            // later cache hits share one instance.
            _cachedData = resultList.ToArray();
            return _cachedData;
        }

        /// <summary>
        /// Refreshes only the memory status and returns its own tuple, without taking the semaphore
        /// or touching the cached array.
        /// </summary>
        public (ulong TotalMB, ulong AvailableMB, ulong UsedMB, double UsagePercent) GetRamInfo()
        {
            _hardwareInfo.RefreshMemoryStatus(); // швидкий виклик
            var memory = _hardwareInfo.MemoryStatus;

            ulong total = memory.TotalPhysical / 1024 / 1024;
            ulong available = memory.AvailablePhysical / 1024 / 1024;
            // Total and available are each truncated to whole megabytes first, so used and the
            // percentage come from those values; 16384 total with 4096 available gives 12288 used
            // and 75 percent.
            ulong used = total - available;
            double usedPercent = ((double)used / total) * 100;

            return (total, available, used, usedPercent);
        }
    }
}
