/*
 * Supplies the same hardware and OS details on Windows, with each getter reading one property of a
 * WMI class through WmiQuery.ExecuteWmiQuery. Every query runs synchronously and its value is
 * wrapped in an already completed Task, so the cancellation token is never consulted. RAMSerial
 * returns an empty string without querying anything. OsInfo builds a readable Windows name from
 * Environment.OSVersion and pairs it with the product key from Win32Helper.
 */
using Utilities;

namespace Galdelin.Kiosk.Utilities.Hardware.Implementation;

/// <summary>
/// Windows implementation of IHardwareInformation.
/// </summary>
public class WindowsHardwareInformation : IHardwareInformation {
    /// <summary>
    /// Gets the name of the CPU.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>CPU name.</returns>
    public Task<string?> CpuName(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_Processor", fieldName: "Name"));
    }

    /// <summary>
    /// Gets the unique identifier of the CPU.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>CPU ProcessorId.</returns>
    public Task<string?> ProcessorId(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_Processor", fieldName: "ProcessorId"));
    }

    /// <summary>
    /// Gets the name of the video card.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Video card name.</returns>
    public Task<string?> VideoName(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_VideoController", fieldName: "Name"));
    }

    /// <summary>
    /// Gets the amount of dedicated video RAM of the video card in bytes.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Video card RAM.</returns>
    public Task<UInt64?> VideoAdapterRam(CancellationToken token = default) {
        // AdapterRAM is read as a nullable uint and widened to ulong; a null result stays null
        // rather than becoming zero.
        var videoAdapterRam = WmiQuery.ExecuteWmiQuery<uint?>(requestType: "Win32_VideoController", fieldName: "AdapterRAM");
        var ram = videoAdapterRam == null ? (ulong?)null : (ulong)videoAdapterRam;
        return Task.FromResult(ram);
    }

    /// <summary>
    /// Gets the name of the hard disk drive.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Hard disk drive name.</returns>
    public Task<string?> HDDName(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_DiskDrive", fieldName: "Caption"));
    }

    /// <summary>
    /// Gets the serial number of the primary hard disk drive.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Hard disk drive serial number.</returns>
    public Task<string?> HDDSerialNumber(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_PhysicalMedia", fieldName: "SerialNumber"));
    }

    /// <summary>
    /// Gets the name of the first RAM module.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>RAM module name.</returns>
    public Task<string?> RAMName(CancellationToken token = default) {
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_PhysicalMemory", fieldName: "Name"));
    }

    /// <summary>
    /// Gets the total installed RAM on the device.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Total installed RAM.</returns>
    public Task<UInt64?> TotalRAM(CancellationToken token = default) {
        // WMI reports TotalPhysicalMemory in bytes.
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<UInt64?>(requestType: "Win32_ComputerSystem", fieldName: "TotalPhysicalMemory"));
    }

    /// <summary>
    /// Gets the motherboard name.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Motherboard name.</returns>
    public Task<string?> MotherBoardName(CancellationToken token = default) {
        // The board name comes from the Product property of Win32_BaseBoard.
        return Task.FromResult(WmiQuery.ExecuteWmiQuery<string>(requestType: "Win32_BaseBoard", fieldName: "Product"));
    }

    /// <summary>
    /// Gets the serial number of the first RAM module.
    /// Only the Linux implementation provides this value; the Windows version returns an empty string.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>RAM module serial number.</returns>
    public Task<string?> RAMSerial(CancellationToken token = default) {
        return Task.FromResult<string?>(string.Empty);
    }

    /// <summary>
    /// Gets the OS version and product key.
    /// </summary>
    /// <param name="token">Cancellation token for async operation.</param>
    /// <returns>Tuple of OS version and product key.</returns>
    public Task<(string? Os, string? Version)> OsInfo(CancellationToken token = default) {
        // Both tuple values are computed when OsInfo is called, before the completed task is
        // returned.
        return Task.FromResult<(string? Os, string? Version)>((GetOsInfo(), Win32Helper.WindowsProductKey));
    }

    /// <summary>
    /// Maps the NT version to a product name: 3.x gives NT 3.51, 4.x gives NT 4.0, 5.0 gives 2000,
    /// other 5.x gives XP, 6.0 Vista, 6.1 7, 6.2 8, 6.3 8.1, and 10.0 gives 10 or 11. Any other version, or
    /// a non-NT platform, leaves the name empty, and then an empty string is returned without the
    /// "Windows" prefix.
    /// </summary>
    private static string GetOsInfo() {
        OperatingSystem os = Environment.OSVersion;
        Version vs = os.Version;

        string operatingSystem = "";
        if (os.Platform == PlatformID.Win32NT) {
            switch (vs.Major) {
                case 3:
                    operatingSystem = "NT 3.51";
                    break;
                case 4:
                    operatingSystem = "NT 4.0";
                    break;
                case 5:
                    // Minor version 0 is Windows 2000; every other 5.x minor, such as 5.1 or 5.2,
                    // is reported as XP.
                    operatingSystem = vs.Minor == 0 ? "2000" : "XP";
                    break;
                case 6:
                    // The discard arm keeps the current value, which is still empty at this point,
                    // so 6.4 and higher 6.x versions produce no name.
                    operatingSystem = vs.Minor switch {
                        0 => "Vista",
                        1 => "7",
                        2 => "8",
                        3 => "8.1",
                        _ => operatingSystem
                    };

                    break;
                case 10:
                    switch (vs.Minor) {
                        case 0:
                            // Windows 11 shares version 10.0 with Windows 10, so the build number
                            // decides: 10.0.22631 gives "11" and 10.0.19045 gives "10".
                            operatingSystem = vs.Build >= 22000 ? "11" : "10";
                            break;
                    }

                    break;
            }
        }

        // Making operating system status.
        if (!string.IsNullOrEmpty(operatingSystem)) {
            operatingSystem = "Windows " + operatingSystem;
            // Appends the service pack text only when one is reported, e.g. "Windows 7 Service
            // Pack 1".
            operatingSystem += !string.IsNullOrEmpty(os.ServicePack) ? " " + os.ServicePack : "";
        }

        return operatingSystem;
    }
}
