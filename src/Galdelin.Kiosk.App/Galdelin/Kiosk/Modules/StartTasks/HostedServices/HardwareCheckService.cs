/*
 * Reads hardware details through IHardwareInformation when the host starts and records each device
 * by sending an AddKioskDevice request through MediatR, using a Windows or a Linux path chosen
 * from the running OS. The Windows path sends a device record only when its name is non-empty. The
 * Linux path sends most records whatever they contain. Both paths refresh runtime info through the
 * runtime installer before reading displays. Windows stores up to two monitors from WMI and marks
 * display slots nobody reported for removal, while Linux stores the whole xrandr listing as one
 * record. Any exception stops the remaining steps and is logged rather than thrown, so startup
 * carries on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common;
using Serilog;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Utilities;
using Galdelin.Kiosk.Utilities.Hardware;

namespace Galdelin.Kiosk.Modules.StartTasks.HostedServices;

public class HardwareCheckService : IHostedService
{
    private readonly ILogger<HardwareCheckService> _logger;
    private readonly IMediator _mediator;
    private readonly IHardwareInformation _hardwareInformation;
    private readonly IRuntimeInstaller _runtimeInstaller;

    public HardwareCheckService(
        ILogger<HardwareCheckService> logger,
        IMediator mediator,
        IHardwareInformation hardwareInformation,
        IRuntimeInstaller runtimeInstaller
    )
    {
        _logger = logger;
        _mediator = mediator;
        _hardwareInformation = hardwareInformation;
        _runtimeInstaller = runtimeInstaller;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Host startup waits here until every hardware query and MediatR send has finished or the start token is cancelled.
        await DetectConfigurationAsync(cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// On a platform that is neither Windows nor Linux, nothing is recorded.
    /// </summary>
    public async Task DetectConfigurationAsync(CancellationToken cancellationToken = default)
    {
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            await DetectWindowsConfiguration(cancellationToken);
        }
        else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            await DetectLinuxConfiguration(cancellationToken);
        }
    }

    private async Task DetectWindowsConfiguration(CancellationToken cancellationToken = default)
    {
        try
        {
            // Processor Information
            var cpuName = await _hardwareInformation.CpuName(cancellationToken);
            var cpuProcessorId = await _hardwareInformation.ProcessorId(cancellationToken);
            if (!string.IsNullOrEmpty(cpuName))
                await _mediator.Send(new AddKioskDevice(DeviceType.CPU, cpuName, cpuProcessorId));

            // Display Information
            var videoName = await _hardwareInformation.VideoName(cancellationToken);
            var videoRamBytes = await _hardwareInformation.VideoAdapterRam(cancellationToken);
            if (!string.IsNullOrEmpty(videoName))
            {
                // Bytes are shown in whole megabytes by integer division, for example 4294967296
                // becomes 4096 MB and 1610612736 becomes 1536 MB. A null reading becomes Unknown
                // size.
                string videoRam = videoRamBytes.HasValue
                        ? $"{videoRamBytes.Value / 1024 / 1024} MB"
                        : "Unknown size";

                await _mediator.Send(new AddKioskDevice(
                    DeviceType.Videocard,
                    videoName,
                    string.Empty,
                    videoRam
                    ));
            }

            // Hard Drive Information
            var hddName = await _hardwareInformation.HDDName(cancellationToken);
            var hddSerialNumber = await _hardwareInformation.HDDSerialNumber(cancellationToken);
            if (!string.IsNullOrEmpty(hddName))
            {
                await _mediator.Send(new AddKioskDevice(
                    DeviceType.Hdd,
                    hddName,
                    hddSerialNumber
                    ));
            }

            // Ram Information
            var physicalMemoryName = await _hardwareInformation.RAMName(cancellationToken);

            var total = await _hardwareInformation.TotalRAM(cancellationToken);
            if (!string.IsNullOrEmpty(physicalMemoryName))
            {
                // This uses the same conversion as video memory, so 8589934592 bytes gives 8192
                // MB.
                var mb = total.HasValue
                    ? $"{total.Value / 1024 / 1024} MB"
                        : "Unknown size";

                await _mediator.Send(new AddKioskDevice(
                    DeviceType.RAM,
                    physicalMemoryName,
                    string.Empty,
                    mb));
            }

            // MotherboardInfo
            var motherBoardName = await
                _hardwareInformation.MotherBoardName(cancellationToken);
            if (!string.IsNullOrEmpty(motherBoardName))
            {
                await _mediator.Send(new AddKioskDevice(
                    DeviceType.Motherboard,
                    motherBoardName,
                    string.Empty
                ));
            }

            var osStrings = await _hardwareInformation.OsInfo(cancellationToken);

            // Unlike the devices above, the OS record is sent without checking for an empty name.
            await _mediator.Send(new AddKioskDevice(
                DeviceType.OS,
                osStrings.Os,
                osStrings.Version
            ));

            // Runtime info is refreshed before display detection, so it runs even when no monitor
            // is found. If it throws, display detection is skipped.
            await _runtimeInstaller.UpdateRuntimeInfoAsync(cancellationToken);
            var monitorInfoDetails = WmiQuery.GetMonitorDetails();
            // Display records are touched only when WMI reports at least one monitor. With none,
            // existing display records stay as they are.
            if (monitorInfoDetails.Count > 0)
            {
                string resolution = string.Empty;
                var displayNumber = 1;
                // This builds one resolution text that every display record shares. The counter
                // also advances for the primary screen, so a primary screen followed by one more
                // gives Main:<info>; Display2:<info>; .
                foreach (var screen in Screen.Screens)
                {
                    resolution += screen.Primary ? "Main:"+ screen.DisplayInfo +"; " : $"Display{displayNumber}:{screen.DisplayInfo}; ";
                    displayNumber++;
                }
                var ix = 1;
                // These are the pending display slots. Each slot the handler reports as stored is
                // removed, and any slot left afterwards is marked for removal.
                List<int> displays = [(int)DeviceType.Display_1, (int)DeviceType.Display_2];
                foreach (var d in monitorInfoDetails)
                {
                    // At most two monitors are recorded: the first as Display_1 and the second as
                    // Display_2. Any further WMI entries are ignored.
                    if(ix>2) break;
                    var disp = ix == 1 ? DeviceType.Display_1 : DeviceType.Display_2;
                    // The name is Manufacturer/ProductCodeID and the serial is SerialNum. The
                    // description is the shared resolution text plus the WMI instance name. Both
                    // display types are passed at the end as the filter.
                    var res = await _mediator.Send(
                        new AddKioskDeviceWithFilter(
                            disp,
                            d.Manufacturer+"/"+d.ProductCodeID, d.SerialNum, resolution+" "+ d.InstanceName + ";", false,
                            null,
                            DeviceType.Display_1, DeviceType.Display_2));
                    // List.Remove does nothing when the reported type is not in the list.
                    displays.Remove(res.DeviceTypeInt);
                    ix++;
                }
                // For example, if only one monitor is found and stored in the first slot, the
                // other entry remains and gets a SetDeviceTimeRemove request for its int cast to
                // DeviceType.
                if (displays.Count > 0)
                {
                    foreach (var deviceTypeInt in displays)
                    {
                        await _mediator.Send(new SetDeviceTimeRemove((DeviceType)deviceTypeInt));
                    }
                    return;
                }
            }

         
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }

    /// <summary>
    /// Only the video card record is guarded by an empty-name check here. CPU, disk, RAM,
    /// motherboard and OS records are sent even when the queries return empty values. The RAM
    /// record also carries a serial.
    /// </summary>
    public async Task DetectLinuxConfiguration(CancellationToken cancellationToken)
    {
        try
        {
            var cpuName = await _hardwareInformation.CpuName(cancellationToken);
            var cpuProcessorId = await _hardwareInformation.ProcessorId(cancellationToken);
            await _mediator.Send(new AddKioskDevice(DeviceType.CPU, cpuName, cpuProcessorId));

            var videoName = await _hardwareInformation.VideoName(cancellationToken);
            var videoRamBytes = await _hardwareInformation.VideoAdapterRam(cancellationToken);
            if (!string.IsNullOrEmpty(videoName))
            {
                string videoRam = videoRamBytes.HasValue
                        ? $"{videoRamBytes.Value / 1024 / 1024} MB"
                        : "Unknown size";
                await _mediator.Send(new AddKioskDevice(
                        DeviceType.Videocard,
                        videoName,
                        string.Empty,
                        videoRam
                    ));
            }

            var hddName = await _hardwareInformation.HDDName(cancellationToken);
            var hddSerialNumber = await _hardwareInformation.HDDSerialNumber(cancellationToken);
            await _mediator.Send(new AddKioskDevice(
                    DeviceType.Hdd,
                    hddName,
                    hddSerialNumber
                ));
            
            var ramTotalMb = await _hardwareInformation.TotalRAM(cancellationToken);
            var ramName = await _hardwareInformation.RAMName(cancellationToken);
            var ramSerial = await _hardwareInformation.RAMSerial(cancellationToken);
            // The value is divided by 1024 twice, as in the Windows path, so 8589934592 becomes
            // 8192 MB.
            string ramTotal = ramTotalMb.HasValue
                ? $"{ramTotalMb.Value / 1024 / 1024} MB"
                : "Unknown size";

            await _mediator.Send(
                new AddKioskDevice(
                    DeviceType.RAM,
                    ramName,
                    ramSerial,
                    ramTotal));

            var motherBoardName = await
                _hardwareInformation.MotherBoardName(cancellationToken);
            await _mediator.Send(new AddKioskDevice(
                    DeviceType.Motherboard,
                    motherBoardName,
                    string.Empty
                ));

            var osStrings = await _hardwareInformation.OsInfo(cancellationToken);
            await _mediator.Send(new AddKioskDevice(
                    DeviceType.OS,
                    osStrings.Os,
                    osStrings.Version
                ));
            await _runtimeInstaller.UpdateRuntimeInfoAsync(cancellationToken);
            // The first output line is dropped, and the remaining lines are trimmed and joined
            // with newlines. The result is a single Display_1 record listing every monitor, with
            // no Display_2 record and no removal step.
            var builder = await BashHelper.BashGetOutputAsync("xrandr --listmonitors", cancellationToken);
            var lines = builder.Split('\n').Skip(1).Select(l => l.Trim());
            var monitorList = string.Join("\n", lines);

            await _mediator.Send(new AddKioskDevice(
                    DeviceType.Display_1,
                    monitorList
                ));
        }
        catch (System.Exception e)
        {
            _logger.LogError(e, "Linux system detection failed");
        }
    }

    /// <summary>
    /// The line is split at the first colon only, so "Model name: Intel X" gives "Intel X" and "a:
    /// b: c" gives "b: c". A line with no colon is returned trimmed, and a null or blank line gives
    /// an empty string.
    /// </summary>
    public static string ExtractValue(string rawLine)
    {
        if (string.IsNullOrWhiteSpace(rawLine)) return string.Empty;

        var parts = rawLine.Split([':'], 2);
        if (parts.Length != 2)
            return rawLine.Trim();

        return parts[1].Trim();
    }

    /// <summary>
    /// This returns the value from the first line containing the given text, using an ordinal,
    /// case-sensitive match, or an empty string when no line matches. raw must not be null, because
    /// Split is called on it directly.
    /// </summary>
    public static string ExtractFirstMatch(string raw, string contains)
    {
        var line = raw.Split('\n').FirstOrDefault(line => line.Contains(contains));
        return line == null ? string.Empty : ExtractValue(line);
    }
    
}
