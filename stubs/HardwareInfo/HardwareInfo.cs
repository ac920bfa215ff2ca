/*
 * Stand-in for the Hardware.Info package (not served by the registry): the members the kiosk calls,
 * read on Linux from /proc and /sys. CPU: /proc/cpuinfo, load from two /proc/stat samples, L3 size
 * from sysfs cache index3; memory: /proc/meminfo; video: /sys/class/drm/cardN/device; drives:
 * /sys/block (loop, ram and zram devices left out); mainboard: /sys/class/dmi/id. Memory modules
 * (SMBIOS, readable only by root) stay an empty list. What the machine does not show stays empty.
 */
using System.Globalization;

namespace Hardware.Info;

public class CPU
{
    public string Name { get; set; } = string.Empty;
    public string ProcessorId { get; set; } = string.Empty;
    public uint NumberOfCores { get; set; }
    public uint NumberOfLogicalProcessors { get; set; }
    public uint L3CacheSize { get; set; }
    public ulong PercentProcessorTime { get; set; }
}

public class MemoryStatus
{
    public ulong TotalPhysical { get; set; }
    public ulong AvailablePhysical { get; set; }
}

public class Memory
{
    public string Manufacturer { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
}

public class VideoController
{
    public string Name { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public ulong AdapterRAM { get; set; }
}

public class Drive
{
    public string Name { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public ulong Size { get; set; }
}

public class Motherboard
{
    public string Manufacturer { get; set; } = string.Empty;
    public string Product { get; set; } = string.Empty;
}

public interface IHardwareInfo
{
    List<CPU> CpuList { get; }
    MemoryStatus MemoryStatus { get; }
    List<Memory> MemoryList { get; }
    List<VideoController> VideoControllerList { get; }
    List<Drive> DriveList { get; }
    List<Motherboard> MotherboardList { get; }
    void RefreshAll();
    void RefreshCPUList(bool includePercentProcessorTime = true, int millisecondsDelayBetweenTwoMeasurements = 500, bool includePerformanceCounters = true);
    void RefreshMemoryStatus();
    void RefreshMemoryList();
    void RefreshVideoControllerList();
    void RefreshDriveList();
    void RefreshMotherboardList();
}

public class HardwareInfo : IHardwareInfo
{
    public List<CPU> CpuList { get; private set; } = [];
    public MemoryStatus MemoryStatus { get; private set; } = new();
    public List<Memory> MemoryList { get; private set; } = [];
    public List<VideoController> VideoControllerList { get; private set; } = [];
    public List<Drive> DriveList { get; private set; } = [];
    public List<Motherboard> MotherboardList { get; private set; } = [];

    public void RefreshAll()
    {
        RefreshCPUList();
        RefreshMemoryStatus();
        RefreshMemoryList();
        RefreshVideoControllerList();
        RefreshDriveList();
        RefreshMotherboardList();
    }

    /// <summary>
    /// includePerformanceCounters is ignored in this stub; Hardware.Info uses it on Windows to read
    /// per-core performance counters.
    /// </summary>
    public void RefreshCPUList(bool includePercentProcessorTime = true, int millisecondsDelayBetweenTwoMeasurements = 500, bool includePerformanceCounters = true)
    {
        var blocks = Read("proc/cpuinfo").Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(block => block.Split('\n').Select(line => line.Split(':', 2))
                .Where(pair => pair.Length == 2)
                .GroupBy(pair => pair[0].Trim(), pair => pair[1].Trim())
                .ToDictionary(group => group.Key, group => group.First()))
            .Where(block => block.ContainsKey("processor"))
            .ToList();

        ulong load = 0;
        if (includePercentProcessorTime)
        {
            var first = ReadCpuTimes();
            Thread.Sleep(millisecondsDelayBetweenTwoMeasurements);
            var second = ReadCpuTimes();
            ulong total = second.Total - first.Total;
            if (total > 0)
                load = 100 - (second.Idle - first.Idle) * 100 / total;
        }

        uint.TryParse(Read("sys/devices/system/cpu/cpu0/cache/index3/size").Trim().TrimEnd('K'), out uint l3Kb);
        CpuList = blocks.GroupBy(block => block.GetValueOrDefault("physical id", "0"))
            .Select(socket => new CPU
            {
                Name = socket.First().GetValueOrDefault("model name", string.Empty),
                ProcessorId = socket.First().GetValueOrDefault("Serial", string.Empty),
                NumberOfCores = uint.TryParse(socket.First().GetValueOrDefault("cpu cores"), out uint cores) ? cores : (uint)socket.Count(),
                NumberOfLogicalProcessors = (uint)socket.Count(),
                L3CacheSize = l3Kb * 1024,
                PercentProcessorTime = load
            })
            .ToList();
    }

    public void RefreshMemoryStatus()
    {
        var values = Read("proc/meminfo").Split('\n').Select(line => line.Split(':', 2)).Where(pair => pair.Length == 2)
            .ToDictionary(pair => pair[0].Trim(), pair => ulong.TryParse(pair[1].Replace("kB", string.Empty).Trim(), out ulong kb) ? kb * 1024 : 0);
        MemoryStatus = new MemoryStatus
        {
            TotalPhysical = values.GetValueOrDefault("MemTotal"),
            AvailablePhysical = values.GetValueOrDefault("MemAvailable", values.GetValueOrDefault("MemFree"))
        };
    }

    public void RefreshMemoryList()
    {
        MemoryList = [];
    }

    public void RefreshVideoControllerList()
    {
        VideoControllerList = Directories("sys/class/drm")
            .Where(card => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(card), @"^card\d+$"))
            .Select(card => Path.Combine(card, "device"))
            .Where(Directory.Exists)
            .Select(device => new VideoController
            {
                Manufacturer = Vendor(File(Path.Combine(device, "vendor")).Trim()),
                Name = $"{Vendor(File(Path.Combine(device, "vendor")).Trim())} {UeventValue(device, "DRIVER")}".Trim(),
                AdapterRAM = ulong.TryParse(File(Path.Combine(device, "mem_info_vram_total")).Trim(), out ulong ram) ? ram : 0
            })
            .ToList();
    }

    public void RefreshDriveList()
    {
        DriveList = Directories("sys/block")
            .Where(block => !System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(block), "^(loop|ram|zram|dm-)"))
            .Select(block => new Drive
            {
                Name = Path.GetFileName(block),
                Model = File(Path.Combine(block, "device", "model")).Trim(),
                SerialNumber = File(Path.Combine(block, "device", "serial")).Trim(),
                Size = ulong.TryParse(File(Path.Combine(block, "size")).Trim(), out ulong sectors) ? sectors * 512 : 0
            })
            .ToList();
    }

    public void RefreshMotherboardList()
    {
        string vendor = Read("sys/class/dmi/id/board_vendor").Trim();
        string product = Read("sys/class/dmi/id/board_name").Trim();
        MotherboardList = vendor.Length == 0 && product.Length == 0 ? [] : [new Motherboard { Manufacturer = vendor, Product = product }];
    }

    private static (ulong Total, ulong Idle) ReadCpuTimes()
    {
        var fields = Read("proc/stat").Split('\n')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
            .Select(field => ulong.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong value) ? value : 0)
            .ToArray();
        return fields.Length < 5 ? (0, 0) : (fields.Take(8).Aggregate(0UL, (sum, value) => sum + value), fields[3] + fields[4]);
    }

    private static string Vendor(string pciVendorId) => pciVendorId switch
    {
        "0x10de" => "NVIDIA",
        "0x1002" => "AMD",
        "0x8086" => "Intel",
        _ => pciVendorId
    };

    private static string UeventValue(string device, string key) =>
        File(Path.Combine(device, "uevent")).Split('\n').FirstOrDefault(line => line.StartsWith(key + "="))?[(key.Length + 1)..] ?? string.Empty;

    /// <summary>
    /// Every read here goes to the Linux /proc and /sys trees. So on Windows, where Hardware.Info
    /// queries WMI, this stub gives empty lists and zero memory figures. A missing or unreadable
    /// file gives an empty string rather than an error.
    /// </summary>
    private static string Read(string path) => File("/" + path);

    private static IEnumerable<string> Directories(string path)
    {
        path = "/" + path;
        return Directory.Exists(path) ? Directory.GetFileSystemEntries(path).Order() : [];
    }

    private static string File(string path)
    {
        try
        {
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : string.Empty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return string.Empty;
        }
    }
}
