using System.Diagnostics;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.OSHelpers;
using Galdelin.Kiosk.Utilities.Hardware;
using Galdelin.Kiosk.Utilities.Managers.Implementations;
using Microsoft.Extensions.Logging.Abstractions;
using Utilities;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// Power, screen, clock, hardware and swap jobs on Linux. The commands that would act on the
/// machine reach the stand-ins of stubs/bin, which log what the code asked for.
/// </summary>
public class OsUtilitiesTests
{
    [Fact]
    public void Reboot_power_off_and_hibernate_ask_systemd_through_sudo()
    {
        SystemController.ExitSystem(RestartOptions.Reboot, quick: true);
        SystemController.ExitSystem(RestartOptions.ShutDown);
        SystemController.ExitSystem(RestartOptions.Hibernate, quick: true);

        string[] lines = StandIns.Lines();
        Assert.Contains("sudo -n systemctl reboot -f", lines);
        Assert.Contains("sudo -n systemctl poweroff", lines);
        Assert.Contains("sudo -n systemctl hibernate", lines);
    }

    [Fact]
    public void Screen_turns_off_and_on_and_the_wake_up_alarm_is_set_in_unix_time()
    {
        var wakeUp = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        MonitorController.TurnOff();
        MonitorController.TurnOn();
        Assert.True(WakeUpController.SetWakeUpTime(wakeUp));

        string[] lines = StandIns.Lines();
        Assert.Contains("xset dpms force off", lines);
        Assert.Contains("xset dpms force on", lines);
        Assert.Contains($"sudo -n rtcwake -m no -t {new DateTimeOffset(wakeUp).ToUnixTimeSeconds()}", lines);
    }

    [Fact]
    public void Time_sync_resets_a_foreign_time_zone_and_leaves_the_clock_when_no_time_server_answers()
    {
        int before = StandIns.Lines().Length;
        SystemTime.SyncSystemTime();

        string[] lines = StandIns.Lines().Skip(before).ToArray();
        if (!File.ResolveLinkTarget("/etc/localtime", true)?.FullName.EndsWith("Europe/Kyiv") ?? true)
            Assert.Contains("sudo -n ln -sf /usr/share/zoneinfo/Europe/Kyiv /etc/localtime", lines);
        if (SystemTime.GetUtcNetworkTime() is null)
            Assert.DoesNotContain(lines, line => line.Contains("date --set") || line.Contains("hwclock"));
    }

    [Fact]
    public async Task Hardware_inventory_reads_the_machine_and_falls_back_to_placeholders()
    {
        var hardware = new HardwareInformation();

        ulong memTotalKb = ulong.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        Assert.Equal(memTotalKb * 1024, await hardware.TotalRAM());
        string modelName = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim();
        Assert.Equal(modelName ?? "Unknown CPU", await hardware.CpuName());
        Assert.False(string.IsNullOrWhiteSpace(await hardware.MotherBoardName()));
        Assert.False(string.IsNullOrWhiteSpace(await hardware.RAMSerial()));
    }

    [Fact]
    public async Task Swap_manager_reads_the_swap_size_and_refuses_a_file_larger_than_the_free_disk()
    {
        var swap = new LinuxSwapFileManager(NullLogger<LinuxSwapFileManager>.Instance);
        int swapTotalKb = int.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("SwapTotal:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        Assert.Equal(swapTotalKb / 1024, await swap.GetCurrentSwapSizeMbAsync());

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => swap.EnsureSwapFileSizeAsync(0));
        await Assert.ThrowsAsync<InvalidOperationException>(() => swap.EnsureSwapFileSizeAsync(int.MaxValue / 2));
        Assert.Contains(StandIns.Lines(), line => line.StartsWith("sudo -S -p  bash -c rm -f /swapfile"));
    }

    [Fact]
    public async Task Shell_runner_returns_both_streams_and_throws_on_a_failed_command_when_asked()
    {
        var (stdOut, stdErr) = await CmdCommand.RunCmdCommandAsync("echo one; echo two >&2");
        Assert.Equal("one", stdOut.Trim());
        Assert.Equal("two", stdErr.Trim());

        var lines = new List<string>();
        await CmdCommand.RunCmdCommandAsync("printf 'a\\nb\\n'", lines.Add);
        Assert.Equal(["a", "b"], lines);

        await Assert.ThrowsAsync<InvalidOperationException>(() => CmdCommand.RunCmdCommandAsync("exit 3", throwOnError: true));
    }
}
