/*
 * Collects hardware and OS details on Linux by running shell commands through BashHelper and
 * pulling values out of their text output. Most getters pass the raw output to ExtractFirstMatch.
 * It takes the first line that contains a label and hands it to ExtractValue, which keeps the text
 * after the first colon. A missing label yields an empty string rather than null, so callers get
 * "" when a tool prints nothing useful. Only VideoAdapterRam reads a sysfs file first and catches
 * exceptions; the other methods have no try/catch, so failures from the commands reach the caller.
 */
using System.Diagnostics.CodeAnalysis;
using Galdelin.Kiosk.Utilities.Common;
using Serilog;

namespace Galdelin.Kiosk.Utilities.Hardware.Implementation;

public class LinuxHardwareInformation : IHardwareInformation {
    /// <summary>
    /// Gets the name of the CPU.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> CpuName(CancellationToken token = default) {
        // lscpu prints lines like "Model name:   <cpu>"; the first line containing the label is
        // taken, and the result is the trimmed text after its colon.
        var lscpuOutput = await BashHelper.BashGetOutputAsync("lscpu", token);
        return ExtractFirstMatch(lscpuOutput, "Model name");
    }

    /// <summary>
    /// Gets the unique identifier of the CPU.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> ProcessorId(CancellationToken token = default) {
        var cpuInfoOutput = await BashHelper.BashGetOutputAsync("cat /proc/cpuinfo", token);
        // Where /proc/cpuinfo has no line containing "Serial", ExtractFirstMatch returns an empty
        // string, not null.
        return ExtractFirstMatch(cpuInfoOutput, "Serial");
    }

    /// <summary>
    /// Gets the name of the video card.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> VideoName(CancellationToken token = default) {
        var lshwOutput = await BashHelper.BashGetOutputAsync("lshw -C display", token);
        // lshw lists each display adapter with a "product:" line; only the first adapter's product
        // is returned.
        return ExtractFirstMatch(lshwOutput, "product");
    }

    /// <summary>
    /// Gets the amount of dedicated video RAM of the video card in bytes.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    [SuppressMessage("Code", "S109:Magic numbers should not be used", Justification = "Use Mb const name instead")]
    public async Task<UInt64?> VideoAdapterRam(CancellationToken token = default) {
        try {
            // 1. vram in sysfs
            var vramSysFsPath = "/sys/class/drm/card0/device/mem_info_vram_total";
            // The DRM sysfs attribute of the first card holds total VRAM as a plain byte count. A
            // missing file or unparsable text falls through to the nvidia-smi query.
            if (File.Exists(vramSysFsPath)) {
                var vramTotal = await File.ReadAllTextAsync(vramSysFsPath, token);
                if (UInt64.TryParse(vramTotal.Trim(), out var vram)) {
                    return vram; // in bytes;
                }
            }

            // 2. nvidea-smi for NVIDEA cards
            var nvidiaOutput = await BashHelper.BashGetOutputAsync("nvidia-smi --query-gpu=memory.total --format=csv,noheader,nounits", token);
            // with no units output is in MiB, e.g. 4096 (4 gb)
            if (UInt64.TryParse(nvidiaOutput.Trim(), out var nvideaVram)) {
                // Without units nvidia-smi reports MiB, so 4096 becomes 4096 * 1024 * 1024 =
                // 4294967296 bytes. If the output has more than one line, TryParse fails on the
                // whole text and the method returns null.
                var ram = nvideaVram * 1024 * 1024; // Megabytes to bytes
                return ram;
            }

            // For AMD/Intel cards; need external tool
            // e.g., "radeontop" for AMD or "intel_gpu_top" for Intel as an approximation
            return null;
        } catch (Exception ex) {
            // Any exception in the try block, including cancellation through the token, is logged
            // and turned into a null result.
            Log.Error(ex, "Не вдалося отримати VRAM");
            return null;
        }
    }

    /// <summary>
    /// Gets the name of the hard disk drive.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> HDDName(CancellationToken token = default) {
        var hddOutput = await BashHelper.BashGetOutputAsync("lsblk -d -o name,model", token);
        // Skips the lsblk header row and returns the first device row trimmed, which holds both
        // the device name and its model, e.g. "sda  <model>". Empty output leaves no row after the
        // header and gives null.
        var hddName = hddOutput.Split('\n')
            .Skip(1)
            .Select(line => line.Trim())
            .FirstOrDefault();
        return hddName;
    }

    /// <summary>
    /// Gets the serial number of the primary hard disk drive.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> HDDSerialNumber(CancellationToken token = default) {
        // Only /dev/sda is queried; the first line containing "ID_SERIAL" is picked, and the text
        // after its first colon is kept.
        var serialOutput = await BashHelper.BashGetOutputAsync("udevadm info --query=all --name=/dev/sda", token);
        return ExtractFirstMatch(serialOutput, "ID_SERIAL");
    }

    /// <summary>
    /// Gets the name of the first RAM module.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> RAMName(CancellationToken token = default) {
        // sudo -n runs dmidecode without prompting for a password. grep keeps each "Memory Device"
        // header plus the 16 lines after it, so the searches below meet the first listed module's
        // lines first.
        var memoryOutput = await BashHelper.BashGetOutputAsync("sudo -n dmidecode -t memory | grep -A16 'Memory Device'", token);
        var ramLines = memoryOutput
            .Split('\n');

        var ramManufacturer = ramLines.FirstOrDefault(l => l.Contains("Manufacturer"));
        var ramManufacturerValue = ramManufacturer != null ? ExtractValue(ramManufacturer) : string.Empty;
        var ramName = ramLines.FirstOrDefault(l => l.Contains("Part Number"));
        var ramNameValue = ramName != null ? ExtractValue(ramName) : string.Empty;
        // Joins manufacturer and part number with a space. When neither line is found the result
        // is a single space, not an empty string or null.
        return ramManufacturerValue + " " + ramNameValue;
    }

    /// <summary>
    /// Gets the serial number of the first RAM module.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> RAMSerial(CancellationToken token = default) {
        var memoryOutput = await BashHelper.BashGetOutputAsync("sudo -n dmidecode -t memory | grep -A16 'Memory Device'", token);
        var ramLines = memoryOutput
            .Split('\n');
        // Uses the same dmidecode query as RAMName and returns the first Serial Number value, or
        // an empty string when no such line exists.
        var ramSerial = ramLines.FirstOrDefault(l => l.Contains("Serial Number"));
        return ramSerial != null ? ExtractValue(ramSerial) : string.Empty;
    }

    /// <summary>
    /// Gets the total installed RAM on the device in megabytes.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<UInt64?> TotalRAM(CancellationToken token = default) {
        var memoryOutput = await BashHelper.BashGetOutputAsync("free -m");
        // free -m prints a row like "Mem:  7856  2100 ..."; after the colon the total comes first,
        // so the first whitespace-separated token, 7856 here, is the size in megabytes. With no
        // Mem row the match is empty, there is no token, and the result is null.
        var memoryLine = ExtractFirstMatch(memoryOutput, "Mem");
        var ramStringValue = memoryLine
            .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault();
        return UInt64.TryParse(ramStringValue, out var ramValue) ? ramValue : null;
    }

    /// <summary>
    /// Gets the motherboard name.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns></returns>
    public async Task<string?> MotherBoardName(CancellationToken token = default) {
        var dmiOutput = await BashHelper.BashGetOutputAsync("dmidecode -s baseboard-product-name", token);
        // dmidecode -s prints only the value, so the whole trimmed output is the board name.
        return dmiOutput.Trim();
    }

    /// <summary>
    /// Gets the OS version and product key.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Tuple of OS version and product key.</returns>
    public async Task<(string? Os, string? Version)> OsInfo(CancellationToken token = default) {
        var machineIdOutput = await BashHelper.BashGetOutputAsync("hostnamectl", token);
        // Both values come from one hostnamectl call, and the Machine ID value fills the
        // product-key slot of the tuple. Either value is empty when its line is missing.
        var osString = ExtractFirstMatch(machineIdOutput, "Operating System");
        var productKeyString = ExtractFirstMatch(machineIdOutput, "Machine ID");
        return (osString, productKeyString);
    }

    /// <summary>
    /// Returns a value from rowLine after ':' phrase.
    /// </summary>
    /// <param name="rawLine">Raw Line.</param>
    /// <returns>Extracted value.</returns>
    public static string ExtractValue(string rawLine) {
        // 1. Перевіряємо чи не пустий рядок
        if (string.IsNullOrWhiteSpace(rawLine)) {
            return string.Empty;
        }

        // 2. Розділяємо по двокрапці і беремо частину після неї
        var parts = rawLine.Split(new[] { ':' }, 2);
        if (parts.Length != 2) {
            return rawLine.Trim(); // якщо немає ':', повертаємо сам рядок
        }

        // Splitting into at most two parts keeps any later colons in the value, so "Key: a:b "
        // gives "a:b".
        return parts[1].Trim();
    }

    /// <summary>
    /// Returns the value of the first line that contains the specified phrase.
    /// Returns an empty string if no line was found.
    /// </summary>
    /// <param name="raw">Input raw text.</param>
    /// <param name="contains">Search phrase.</param>
    /// <returns></returns>
    public static string ExtractFirstMatch(string raw, string contains) {
        // The match is a case-sensitive substring test on each line, so the first line that merely
        // contains the phrase wins; "Serial" would also match a line labelled "Serial Number".
        var rawLine = raw.Split('\n')
            .FirstOrDefault(line => line.Contains(contains));
        return rawLine == null ? string.Empty : ExtractValue(rawLine);
    }
}
