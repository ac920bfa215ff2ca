using Galdelin.Kiosk.Utilities.Managers.Implementations;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// The swap job on Linux. The commands that would act on the machine reach the stand-ins of
/// stubs/bin, which log what the code asked for.
/// </summary>
public class OsUtilitiesTests
{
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
    public async Task Swap_manager_reports_a_swap_file_that_swapon_did_not_switch_on_as_a_failure()
    {
        var swap = new LinuxSwapFileManager(NullLogger<LinuxSwapFileManager>.Instance);
        // The sudo stand-in runs none of fallocate, mkswap and swapon, so no /swapfile is active.
        await Assert.ThrowsAsync<InvalidOperationException>(() => swap.EnsureSwapFileSizeAsync(1, persist: false, forceReplace: true));
        Assert.Contains(StandIns.Lines(), line => line.StartsWith("sudo -S -p  bash -c swapon /swapfile"));
    }
}
